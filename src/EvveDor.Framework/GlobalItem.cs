/*
 * A name/value string pair with a Guid Id and an integer Tag; both constructors leave Id as
 * Guid.Empty and Tag as zero.
 */
namespace EvveDor.Framework
{
    public class GlobalItem
    {
        public GlobalItem()
        {
        }

        public GlobalItem(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public string Value { get; set; }
        public System.Guid Id { get; set; }
        public int Tag { get; set; }
    }
}

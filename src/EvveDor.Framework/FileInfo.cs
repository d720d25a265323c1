/*
 * Holds a file's name and its text content as strings.
 */
namespace EvveDor.Framework
{
    public class FileInfo
    {
        public string Name { get; set; }
        public string Content { get; set; }
    }
}

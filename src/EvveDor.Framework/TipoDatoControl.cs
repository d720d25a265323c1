/*
 * Kinds of control data; the values number 0 to 5 in declared order.
 */
namespace EvveDor.Framework.Cloud
{
    public enum TipoDatoControl
    {
        TEXT, Enum, FECHA_HORA, Seleccion, Collection, SF_Object
    }
}

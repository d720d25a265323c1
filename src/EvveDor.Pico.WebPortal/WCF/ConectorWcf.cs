/*
 * A WCF service class whose one operation, DoWork, does nothing.
 */
using System.ServiceModel;

namespace EvveDor.Pico.WebPortal.WCF
{
    public class ConectorWcf : IConectorWcf
    {
        public void DoWork()
        {
        }
    }
}

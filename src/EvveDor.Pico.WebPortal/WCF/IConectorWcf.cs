/*
 * WCF service contract exposing a single parameterless, void operation.
 */
using System.ServiceModel;

namespace EvveDor.Pico.WebPortal.WCF
{
    [ServiceContract]
    public interface IConectorWcf
    {
		/// <summary>
		/// Without this attribute, WCF would not expose DoWork.
		/// </summary>
		[OperationContract]
        void DoWork();
    }
}

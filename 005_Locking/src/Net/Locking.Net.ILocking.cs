/*
 * WCF contract exposing one generic operation: an integer code plus bytes in, a code plus bytes
 * out.
 */
#pragma warning disable 1591

namespace Locking.Net {

	[System.ServiceModel.ServiceContractAttribute(Namespace="Lanmetec")]
	internal interface ILocking {
		
		[System.ServiceModel.OperationContractAttribute(Action="IMM/ILocking/Perform", ReplyAction="IMM/ILocking/PerformResponse")]
		System.Tuple<int, byte[]> Perform(int operation, byte[] data);
	}
}

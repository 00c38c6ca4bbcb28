/*
 * Extends that contract with a task-based variant mapped to the same action names, so clients can
 * await the identical Perform call.
 */
#pragma warning disable 1591

namespace Locking.Net {

	[System.ServiceModel.ServiceContractAttribute(Namespace = "Lanmetec")]
	internal interface ILockingChannel : ILocking {
		[System.ServiceModel.OperationContractAttribute(Action = "IMM/ILocking/Perform", ReplyAction = "IMM/ILocking/PerformResponse")]
		System.Threading.Tasks.Task<System.Tuple<int, byte[]>> PerformAsync(int op, byte[] data);
	}
}
#pragma warning restore 1591

// Until BendMachine.cs joins the build with the bend engine (issue #5), this holds its place for Machine.Wrap; delete it then.
namespace Flux.API
{
	public class BendMachine : Machine
	{
		internal BendMachine(global::Flux.BendMachine q) : base(q) { }
		internal static BendMachine Wrap(global::Flux.BendMachine q) => q is null ? null : new BendMachine(q);
	}
}

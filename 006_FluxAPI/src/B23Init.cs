/*
 * Wraps an inner Flux.B23Init and forwards every member and override to it, so equality and
 * hashing follow the wrapped object. Inventory builds a new immutable array of new BToolList
 * wrappers on each read. InitializeTools wraps whatever object the inner call returns in a new
 * wrapper, and gives null when that result is null.
 */
using System;
using System.Collections.Immutable;
using System.Linq;

namespace Flux.API
{
	public class B23Init
	{
		internal readonly global::Flux.B23Init Q;

		public B23Init() => Q = new global::Flux.B23Init();
		protected internal B23Init(global::Flux.B23Init q) => Q = q;
		internal static B23Init Wrap(global::Flux.B23Init q)
		{
			return q is null ? null : new B23Init(q);
		}

		public override string ToString()
		{
			return Q.ToString();
		}
		public override int GetHashCode()
		{
			return Q.GetHashCode();
		}
		public override bool Equals(object obj)
		{
			return obj is B23Init && ((B23Init)obj).Q.Equals(Q);
		}

		public ImmutableArray<BToolList> Inventory
		{
			get
			{
				return Q.Inventory.Select(i => BToolList.Wrap(i)).ToIArray();
			}
		}

		public void Exec()
		{
			Q.Exec();
		}

		public int InitializeMachine(string xmlFile = null, string testDir = null)
		{
			return Q.InitializeMachine(xmlFile, testDir);
		}

		public B23Init InitializeTools(string jsonFile = null)
		{
			return B23Init.Wrap(Q.InitializeTools(jsonFile));
		}
	}
}

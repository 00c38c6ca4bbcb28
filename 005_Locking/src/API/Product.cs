using System;

namespace Locking.API
{
	/// <summary>
	/// Identifies an app by unique id, name, and possible UI version
	/// </summary>
	public struct Product
	{
		/// <summary>
		/// None is the default struct: ProductID 0, null Name, Version 0.
		/// </summary>
		static public readonly Product None;
		public int ProductID;
		public string Name;
		public int Version;
		/// <summary>
		/// Identifies an app with no version
		/// </summary>
		/// <param name="id">Lock productid</param>
		/// <param name="name">product name</param>
		public Product(int id, string name) : this(id, name, 0) { }
		public Product(int id, string name, int version)
		{
			ProductID = id;
			Name = name;
			Version = version;
		}
		/// <summary>
		/// Version 0 is left out of the text; Name X with Version 3 gives X(3).
		/// </summary>
		public override string ToString() { return Name + (Version == 0 ? "" : "(" + Version.ToString() + ")"); }
	}
}

/*
 * Holds the NC listings of a program set and runs them into an operation tree. The constructor
 * sorts the listings into one main program and a map of subprograms by name. BuildOpTree executes
 * the main program through NcProgramContext, which calls back into BuildSubprogram for each
 * subprogram it reaches. Subprogram results are cached only for the length of a build; afterwards
 * only the inch flag, the main program's absolute flag and each subprogram's dimension mode
 * remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;

namespace LSTParser {
internal class NcContext {
	private readonly NcConfig mCfg;
	private readonly ILogger mLogger;
	private readonly Dictionary<string,List<string>> mListingsMap = new Dictionary<string, List<string>>();
	private readonly string mMainProgramName;
	private readonly List<string> mMainProgramListing;
	private List<string> mProcessedSubprograms;
	private bool mUsesInch;
	private Dictionary<string, Tuple<double,double,bool,bool,NcCoordXfm>> mHeadDisplacementMap;

	public NcContext(NcConfig ncConfig, ILogger logger) {
		mCfg = ncConfig;
		mLogger = logger;

		foreach (Tuple<string,bool,List<string>> t in ncConfig.GetNcListings()) {
			// Item2 marks the main program, and a second main throws. A repeated subprogram name
			// makes Dictionary.Add throw.
			if (t.Item2) {
				if (mMainProgramName != null)
					throw new System.IO.FileFormatException("Duplicate MAIN program");
				mMainProgramName = t.Item1;
				mMainProgramListing = t.Item3;
			} else
				mListingsMap.Add(t.Item1, t.Item3);
		}
	}

	public bool IsMainProgramName(string programName) {
		return mMainProgramName == programName;
	}

	public bool IsSubProgramName(string subProgramName) {
		return mListingsMap.ContainsKey(subProgramName);
	}

	public ILogger Logger {
		get { return mLogger; }
	}

	public void BuildOpTree(IOpTreeBuilder treeBuilder) {
		if (mMainProgramName == null)
			throw new System.IO.FileFormatException("Missing MAIN program");

		// Main program
		mProcessedSubprograms = new List<string>();
		mHeadDisplacementMap = new Dictionary<string, Tuple<double, double, bool, bool, NcCoordXfm>>();
		NcProgramContext prgCtx = new NcProgramContext(this, mMainProgramName, mMainProgramListing, treeBuilder);
		prgCtx.Execute();
		mUsesInch = prgCtx.UsesInch;
		IsMainPrgAbsolute = prgCtx.IsMainPrgAbsolute;
		// Item3 of each subprogram's result is its absolute-dimension flag, kept per subprogram name.
		SubPgmsDimensionMode = mHeadDisplacementMap.ToDictionary(a => a.Key, b => b.Value.Item3);

		mProcessedSubprograms = null;
		mHeadDisplacementMap = null;
	}

	/// <summary>
	/// Valid only during BuildOpTree, while the processed list and the cache exist. Each subprogram
	/// executes once per build, and later calls return the cached result. An unknown name throws
	/// KeyNotFoundException from the listings map.
	/// </summary>
	public Tuple<double,double,bool,bool,NcCoordXfm> BuildSubprogram(NcProgramContext callingProgram, string subprogramName) {
		if (!mProcessedSubprograms.Contains(subprogramName)) {
			mProcessedSubprograms.Add(subprogramName);
			NcProgramContext prgCtx = new NcProgramContext(callingProgram, subprogramName, mListingsMap[subprogramName]);
			Tuple<double, double, bool, bool, NcCoordXfm> hdInfo = prgCtx.Execute();
			mHeadDisplacementMap.Add(subprogramName, hdInfo);
		}

		return mHeadDisplacementMap[subprogramName];
	}

	internal NcConfig GetNcConfig() {
		return mCfg;
	}

	internal bool IsMainPrgAbsolute {
		get;
		private set;
	}

	internal Dictionary<string, bool> SubPgmsDimensionMode {
		get;
		private set;
	}

	internal bool UsesInch {
		get { return mUsesInch; }
	}
}
}

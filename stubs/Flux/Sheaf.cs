// Stands in for the Flux engine's sheet-metal settings namespace Sheaf (surface, film, gas, corner and approach kinds).
namespace Sheaf
{
	// surface treatment of the sheet (Vulcan's laser-database names first, then the LTT export's)
	public enum ETreatment { None, ElectroGalv, HotDipGalv, Galv, Primered, Scaled, Hand, Galvanized, Polished, Anodized }
	// protective film on the sheet
	public enum EFilm { None, OneSide, TwoSides, Black, Silver }
	// cutting gas
	public enum EGasTypes { Undefined, O2, N2, Air, O2LowPressure, Argon }
	// how a corner is driven round
	public enum ECornerDetours { Straight, Loops, RoundLoops, RoundLoopsIn, RoundLoopsOut, Loop, Rounding, LoopAndRounding, RoundAndLoop, CornerCutoff }
	// approach shapes (0 is none)
	public enum EAppType { Transition = 1, PerpToContour }
}

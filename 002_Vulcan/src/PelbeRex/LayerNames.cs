
/*
 * Holds a layer's name and its use as two independent, settable strings.
 */
namespace PelbeRex;

class LayerNames
{
	public string LayerName { get; set; }
	public string LayerUse { get; set; }
}

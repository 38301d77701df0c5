// Stand-in of the outline component (the global `Outline` MonoBehaviour of the "Quick Outline" asset),
// written from the app's calls (MaterialControl, OutdoorDiyGrid, RPC, RPCControl); not a copy. There is
// no renderer here: it only keeps whether it is on (enabled, inherited) and its colour.
using UnityEngine;

public class Outline : MonoBehaviour
{
    public Color OutlineColor = Color.white;
}

// Stand-in for the Turbo Slicer asset: base of the scripts that the slicer hands the parts of a cut object.
using UnityEngine;

public abstract class AbstractSliceHandler : MonoBehaviour
{
    public abstract void handleSlice(GameObject[] results);
}

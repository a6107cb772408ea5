using UnityEngine;

//plots the path of this object by leaving markers on a canvas that moves sideways
public class PlotCurve : MonoBehaviour
{
    public GameObject marker;
    public GameObject canvas;

    void Update()
    {
        Instantiate(marker, canvas.transform).transform.position = gameObject.transform.position;
        // Markers are children of the canvas, so shifting it each frame spreads earlier markers
        // sideways into a curve.
        canvas.transform.Translate(new Vector3(0.01f, 0, 0));
    }
}

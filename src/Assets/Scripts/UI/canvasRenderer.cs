using UnityEngine;

public class canvasRenderer : MonoBehaviour
{
    [SerializeField]
    VR_Support vrsupport;

    [SerializeField]
    Transform vrcamera;

    // Start is called before the first frame update
    void Start()
    {
        if (vrsupport.isInVR())
        {
            this.gameObject.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            // Parenting to the camera first lets the local position, scale and rotation below hold
            // the panel at a fixed offset in view.
            transform.SetParent(vrcamera);
            RectTransform trans = this.gameObject.GetComponent<RectTransform>();
            trans.localPosition = new Vector3(0, 2.0f, 2.68f);
            trans.localScale = 0.005f * Vector3.one;
            trans.localRotation = Quaternion.identity;
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}

using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class UIBarUpdater : MonoBehaviour
{
    private Slider slider;

    // Start is called before the first frame update
    void Start()
    {
        slider = this.gameObject.GetComponent<Slider>();
    }

    /// <summary>
    /// Must not be called before Start caches the slider. The Slider clamps the value to its range.
    /// </summary>
    public void update(float val)
    {
        slider.value = val;
    }
}

/*
 * Holds an Inspector-set flag, read through isInVR, that marks whether the scene runs in VR.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Windows;

public class VR_Support: MonoBehaviour{


        [SerializeField] bool inVR;
        public bool isInVR()
        {
                return inVR;
        }

}

/*
 * Relays parameterless handlers to GeneralInput commands. OnPrepare and OnBayonets call their
 * commands in the reverse order from GeneralInput's callbacks, and OnMovement only logs.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class InputForwarding : MonoBehaviour
{
    [SerializeField]
    private GeneralInput input;

    void OnCharge() {
        input.charge();
    }

    void OnPrepare() {
        input.make_ready();
        input.present();
    }

    void OnFire() {
        input.fire();
    }

    void OnBayonets() {
        input.fix_bayonets();
        input.unfix_bayonets();
    }

    void OnChargeBayonets() {
        input.charge_bayonets();
    }

    void OnMovement() {
        Debug.Log("value::::::");
    }
}

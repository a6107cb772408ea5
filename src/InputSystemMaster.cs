/*
 * Builds the project's input actions in code: thirteen keyboard actions for commanding companies
 * and one for mouse motion, held in fields of each instance. The CompanyControl and Mouse
 * properties return a new small struct on every access that only points back at the instance, so
 * Enable, Disable and SetCallbacks on them all act on the same actions. SetCallbacks hooks each
 * method of a handler interface to one action's started, performed and canceled events. Actions
 * fire only while enabled, and Enable turns on both maps.
 */
using System;
using UnityEngine.InputSystem;

// The class that Unity's Input System generates from the project's input actions (InputSystemMaster.inputactions),
// in its plainest form: the action maps CompanyControl and Mouse, one action a callback, each with its binding.
public class InputSystemMaster
{
    /// <summary>
    /// SetCallbacks picks actions by their position in this array, so the order built in the
    /// constructor must match its indices; inserting an action shifts every handler after it.
    /// </summary>
    private readonly InputAction[] companyControl;
    private readonly InputAction mouseMove;

    public InputSystemMaster()
    {
        // Movement has no binding of its own: the 2DVector composite combines W, S, A and D, so W
        // alone reads (0, 1), while A and D held together cancel to 0 on x.
        InputAction movement = new InputAction("Movement", InputActionType.Value);
        movement.AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/w")
            .With("Down", "<Keyboard>/s")
            .With("Left", "<Keyboard>/a")
            .With("Right", "<Keyboard>/d");
        companyControl = new InputAction[] {
            new InputAction("Fire", InputActionType.Button, "<Keyboard>/f"),
            new InputAction("Prepare", InputActionType.Button, "<Keyboard>/p"),
            new InputAction("Bayonet", InputActionType.Button, "<Keyboard>/b"),
            movement,
            new InputAction("Charge", InputActionType.Button, "<Keyboard>/c"),
            new InputAction("ChargeBayonets", InputActionType.Button, "<Keyboard>/v"),
            new InputAction("Stop", InputActionType.Button, "<Keyboard>/h"),
            new InputAction("Address_1", InputActionType.Button, "<Keyboard>/1"),
            new InputAction("Address_2", InputActionType.Button, "<Keyboard>/2"),
            new InputAction("Address_3", InputActionType.Button, "<Keyboard>/3"),
            new InputAction("Reload", InputActionType.Button, "<Keyboard>/r"),
            new InputAction("FormUp", InputActionType.Button, "<Keyboard>/u"),
            new InputAction("Debug", InputActionType.Button, "<Keyboard>/k"),
        };
        // MouseMove reads the pointer's motion since the previous update, not its position.
        mouseMove = new InputAction("MouseMove", InputActionType.Value, "<Mouse>/delta");
    }

    public CompanyControlActions CompanyControl => new CompanyControlActions(this);
    public MouseActions Mouse => new MouseActions(this);

    public void Enable()
    {
        CompanyControl.Enable();
        Mouse.Enable();
    }

    public void Disable()
    {
        CompanyControl.Disable();
        Mouse.Disable();
    }

    // the callback hears the action's started, performed and canceled phases
    private static void setCallback(InputAction action, Action<InputAction.CallbackContext> callback)
    {
        // Each call adds the delegate again, so calling SetCallbacks twice with the same handler
        // runs each method twice per phase; nothing here removes a callback.
        action.started += callback;
        action.performed += callback;
        action.canceled += callback;
    }

    public struct CompanyControlActions
    {
        private readonly InputSystemMaster wrapper;
        public CompanyControlActions(InputSystemMaster wrapper) { this.wrapper = wrapper; }

        public void Enable() { foreach (InputAction a in wrapper.companyControl) a.Enable(); }
        public void Disable() { foreach (InputAction a in wrapper.companyControl) a.Disable(); }

        public void SetCallbacks(ICompanyControlActions instance)
        {
            InputAction[] a = wrapper.companyControl;
            // Indices follow the constructor's list: 0 Fire, 1 Prepare, 2 Bayonet, 3 Movement, 4
            // Charge, 5 ChargeBayonets, 6 Stop, and so on to 12 Debug.
            setCallback(a[0], instance.OnFire);
            setCallback(a[1], instance.OnPrepare);
            setCallback(a[2], instance.OnBayonet);
            setCallback(a[3], instance.OnMovement);
            setCallback(a[4], instance.OnCharge);
            setCallback(a[5], instance.OnChargeBayonets);
            setCallback(a[6], instance.OnStop);
            setCallback(a[7], instance.OnAddress_1);
            setCallback(a[8], instance.OnAddress_2);
            setCallback(a[9], instance.OnAddress_3);
            setCallback(a[10], instance.OnReload);
            setCallback(a[11], instance.OnFormUp);
            setCallback(a[12], instance.OnDebug);
        }
    }

    public struct MouseActions
    {
        private readonly InputSystemMaster wrapper;
        public MouseActions(InputSystemMaster wrapper) { this.wrapper = wrapper; }

        public void Enable() { wrapper.mouseMove.Enable(); }
        public void Disable() { wrapper.mouseMove.Disable(); }

        public void SetCallbacks(IMouseActions instance)
        {
            setCallback(wrapper.mouseMove, instance.OnMouseMove);
        }
    }

    /// <summary>
    /// Each method receives all three phases of its action, so a handler for a button sees a press
    /// as started then performed, and a release as canceled.
    /// </summary>
    public interface ICompanyControlActions
    {
        void OnFire(InputAction.CallbackContext context);
        void OnPrepare(InputAction.CallbackContext context);
        void OnBayonet(InputAction.CallbackContext context);
        void OnMovement(InputAction.CallbackContext context);
        void OnCharge(InputAction.CallbackContext context);
        void OnChargeBayonets(InputAction.CallbackContext context);
        void OnStop(InputAction.CallbackContext context);
        void OnAddress_1(InputAction.CallbackContext context);
        void OnAddress_2(InputAction.CallbackContext context);
        void OnAddress_3(InputAction.CallbackContext context);
        void OnReload(InputAction.CallbackContext context);
        void OnFormUp(InputAction.CallbackContext context);
        void OnDebug(InputAction.CallbackContext context);
    }

    public interface IMouseActions
    {
        void OnMouseMove(InputAction.CallbackContext context);
    }
}

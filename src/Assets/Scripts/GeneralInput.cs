/*
 * Turns input-action callbacks into orders for one chosen company and shows that company's stats
 * on screen. Awake builds the input-action wrapper, registers this object for the company and
 * mouse maps, and switches between the VR and non-VR cameras and objects. OnEnable and OnDisable
 * then turn input on and off. Each callback acts only on the frame its button goes down, and most
 * call a command method. Command methods start a coroutine on addressedCompany and do nothing
 * until an Address key has picked a company. The param field is shared: it holds the company
 * number and, after a sideways move, the wheel direction.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;


public class GeneralInput : MonoBehaviour, InputSystemMaster.ICompanyControlActions, InputSystemMaster.IMouseActions
{
    private InputSystemMaster inputMaster;
    /// <summary>
    /// Stays null until a valid Address key is pressed, and every command method checks it first. A
    /// rejected index keeps the previous company.
    /// </summary>
    private Company addressedCompany = null;
    /// <summary>
    /// Holds the 1-based company number while addressing, and the wheel direction flag after a
    /// sideways move.
    /// </summary>
    private int param;

    [SerializeField]
    private VR_Support vr_support;
    [SerializeField]
    private CameraFollow cameraFollowScript;
    [SerializeField]
    private GameObject cameraVR;
    [SerializeField]
    private GameObject cameraNonVR;
    [SerializeField]
    private GameObject[] gameObjectVR;
    [SerializeField]
    private GameObject[] gameObjectNonVR;
    [SerializeField]
    private Company[] companies;
    [SerializeField]
    private Slider morale;
    [SerializeField]
    private Slider energy;
    [SerializeField]
    private Text soldierCount;
    [SerializeField]
    private GameObject canvas;


    /// <summary>
    /// Runs before OnEnable, so inputMaster exists by the time it is enabled. Callbacks are
    /// registered before any input can arrive.
    /// </summary>
    void Awake() {
        inputMaster = new InputSystemMaster();
        InputSystemMaster.CompanyControlActions companyAction = inputMaster.CompanyControl;
        companyAction.SetCallbacks(this);
        InputSystemMaster.MouseActions mouseControl = inputMaster.Mouse;
        mouseControl.SetCallbacks(this);

        // In VR the flat camera's AudioListener is turned off as well as its Camera.
        if (vr_support.isInVR()) {
            cameraNonVR.GetComponent<Camera>().enabled = false;
            cameraNonVR.GetComponent<AudioListener>().enabled = false;
            cameraVR.SetActive(true);

        } else {
            cameraNonVR.GetComponent<Camera>().enabled = true;
            cameraVR.SetActive(false);
        }

        foreach (GameObject gO in gameObjectVR) {
            gO.SetActive(vr_support.isInVR());
        }

        foreach (GameObject gO in gameObjectNonVR) {
            gO.SetActive(!vr_support.isInVR());
        }
    }


    void OnEnable() {
        inputMaster.Enable();
    }

    void OnDisable() {
        inputMaster.Disable();

    }

    public int getParam() { return this.param; }

    public void setParam(int p) { this.param = p; }

    public void addressCompany() {
        this.canvas.SetActive(true);

        // Valid values are 1 through companies.Length. With 3 companies, param 3 selects
        // companies[2], while 0 or 4 logs a warning. The canvas is shown before this check, so it
        // appears even when the index is rejected.
        if (this.param - 1 < 0 || this.param > this.companies.Length)
        {
            Debug.LogWarning("Cannot address " + this.param + "th company, as it does not exist!");
            return;
        }

        this.addressedCompany = this.companies[param - 1];

    }

    public void make_ready() {

        if (this.addressedCompany != null) {
            StartCoroutine(addressedCompany.action(RedCoat.Soldier_Action.make_ready));
        }
       
    }
    public void present() {
       
        if (this.addressedCompany != null)
        {
            StartCoroutine(addressedCompany.action(RedCoat.Soldier_Action.present));
        }
    }
    public void fire() {
        if (this.addressedCompany != null)
        {
            addressedCompany.shoot();
        }

    }
    public void forward() {
        if (this.addressedCompany != null)
        {
            StartCoroutine(addressedCompany.forward());
        }
    }
    public void backward() {
        if (this.addressedCompany != null)
        {
            StartCoroutine(addressedCompany.fallback());
        }
    }
    public void march() {
        if (this.addressedCompany != null)
        {
            
            StartCoroutine(addressedCompany.march());
        }
    }

    /// <summary>
    /// Starts two coroutines in the same frame, one setting the direction and one starting the
    /// march.
    /// </summary>
    public void forward_march() {
        forward();
        march();
    }

    public void halt() {
        if (this.addressedCompany != null)
        {
            StartCoroutine(addressedCompany.halt());
        }
    }

    public void bayonets() {
        if (this.addressedCompany != null) {
            StartCoroutine(addressedCompany.action(RedCoat.Soldier_Action.bayonets));
        }
    }

    public void fix() {

        if (this.addressedCompany != null)
        {
            StartCoroutine(addressedCompany.action(RedCoat.Soldier_Action.fix));
        }
    }

    public void fix_bayonets() {
        fix();
        bayonets();
    }

    public void unfix_bayonets() {
        if (this.addressedCompany != null) {
            StartCoroutine(addressedCompany.action(RedCoat.Soldier_Action.unfix_bayonets));
        }
    }

    public void charge_bayonets() {
        if (this.addressedCompany != null)
        {
            StartCoroutine(addressedCompany.action(RedCoat.Soldier_Action.charge_bayonet));
        }
    }

    public void charge() {
        if (this.addressedCompany != null)
        {
            StartCoroutine(addressedCompany.charge());
        }
    }

    public void shoulder_arms() {
        if (this.addressedCompany != null) {
            StartCoroutine(addressedCompany.action(RedCoat.Soldier_Action.shoulder_arms));
        }
    }

    public void wheel() {
        if (this.addressedCompany != null) {
            // Passes true when param is 1, which OnMovement sets for a leftward or zero x.
            StartCoroutine(addressedCompany.wheel(this.param == 1));
        }
        
    }

    public void reload() {
        if (this.addressedCompany != null)
        {
            StartCoroutine(addressedCompany.action(RedCoat.Soldier_Action.reload));
        }
    }

    public void formUp() {
        if (this.addressedCompany != null)
        {
            StartCoroutine(addressedCompany.formUp());
        }
    }

    public void changeFormation(FormationConstraints.FormationChangeData fcd) {
        if (this.addressedCompany != null)
        {
            StartCoroutine(addressedCompany.changeFormation(fcd));
        }
    }

    public void turnFormation(FormationConstraints.Eyes eyes) {
        if (this.addressedCompany != null) {
            StartCoroutine(addressedCompany.turnFormation(eyes));
        }

    }

    public void turnLeft()
    {
        turnFormation(FormationConstraints.Eyes.left);
    }

    public void turnRight()
    {
        turnFormation(FormationConstraints.Eyes.right);
    }

    public void fallback()
    {
        if (this.addressedCompany != null)
        {
            StartCoroutine(addressedCompany.fallback());
        }
    }

    public void formLine()
    {
        if (this.addressedCompany != null)
        {
            StartCoroutine(addressedCompany.formLine());
        }
    }

    public void formColumn()
    {
        if (this.addressedCompany != null)
        {
            StartCoroutine(addressedCompany.formColumn());
        }
    }

    /// <summary>
    /// Checking wasPressedThisFrame means each press acts once and later callbacks for the same
    /// action do nothing. The cast assumes the bound control is a button.
    /// </summary>
    public void OnFire(InputAction.CallbackContext context)
    {
        if (((ButtonControl)context.control).wasPressedThisFrame) {
            fire();
        }

    }

    public void OnPrepare(InputAction.CallbackContext context) {
        if (((ButtonControl)context.control).wasPressedThisFrame) {
            // Starts present and then make_ready in the same frame.
            present();
            make_ready();
        }
    }

    public void OnBayonet(InputAction.CallbackContext context)
    {
        if (((ButtonControl)context.control).wasPressedThisFrame) {
            // Unfixes and then fixes, starting three coroutines in this order.
            unfix_bayonets();
            fix_bayonets();
        
        }
    }

    public void OnMovement(InputAction.CallbackContext context)
    {
        if (((ButtonControl)context.control).wasPressedThisFrame) {
            Vector2 movement = context.ReadValue<Vector2>();
            // Sideways input reuses param as the wheel flag. For example, x = -1 sets param 1 and
            // calls wheel(true), while x = +1 sets param 0 and calls wheel(false). The addressed
            // company stays selected, because addressCompany only reads param when an Address key
            // is pressed.
            if (movement.x != 0) {
                setParam(movement.x>0? 0
                        :1);
                wheel();
            }
            if (movement.y != 0) {
                
                // Both directions then start march, so vertical input sets the direction and
                // begins moving in one press.
                if (movement.y > 0) {
                    forward();
                } else {
                    backward();
                }
                march();
            }
        }
    }

    public void OnCharge(InputAction.CallbackContext context)
    {
        if (((ButtonControl)context.control).wasPressedThisFrame) {
            charge();
        
        }
    }

    public void OnChargeBayonets(InputAction.CallbackContext context)
    {
        if (((ButtonControl)context.control).wasPressedThisFrame) {
            charge_bayonets();
        
        }
    }

    public void OnStop(InputAction.CallbackContext context)
    {
        if (((ButtonControl)context.control).wasPressedThisFrame) {
         
            // Stops the company and returns it to shoulder arms together.
            halt();
            shoulder_arms();        
        }
    }

    public void OnAddress_1(InputAction.CallbackContext context)
    {
        if (((ButtonControl)context.control).wasPressedThisFrame) {
            setParam(1);
            addressCompany();
        
        }
    }

    public void OnAddress_2(InputAction.CallbackContext context)
    {
        if (((ButtonControl)context.control).wasPressedThisFrame) {
            setParam(2);
            addressCompany();
        
        }
    }

    public void OnAddress_3(InputAction.CallbackContext context)
    {
        if (((ButtonControl)context.control).wasPressedThisFrame) {
            setParam(3);
            addressCompany();
        
        }
    }

    public void OnReload(InputAction.CallbackContext context) {
        
        if (((ButtonControl)context.control).wasPressedThisFrame) {
            reload();
        
        }
    }

    public void OnFormUp(InputAction.CallbackContext context)
    {
        if (((ButtonControl)context.control).wasPressedThisFrame) {
            formUp();
        
        }
    }

    public void OnDebug(InputAction.CallbackContext context)
    {
        if (((ButtonControl)context.control).wasPressedThisFrame) {
            // This debug binding currently forms the company into a column.
            formColumn();
        
        }
    }

    public void OnMouseMove(InputAction.CallbackContext context) {
        // Mouse look is skipped in VR, where the headset drives the view.
        if (vr_support.isInVR()) {
            return;
        }
        Vector2 mouse_delta = context.ReadValue<Vector2>();
        // Vertical mouse motion becomes pitch about x and is inverted so that moving the mouse up
        // tilts the view up. Horizontal motion becomes yaw about y.
        cameraFollowScript.translateCameraRotation(new Vector3(-mouse_delta.y, mouse_delta.x, 0));

    }

    /// <summary>
    /// Polls the addressed company every frame so the HUD always reflects its current soldier
    /// count, morale and energy. It shows "-" and empty sliders while no company is addressed.
    /// </summary>
    void Update() {
        if (this.addressedCompany == null) {
            this.soldierCount.text = "-";
            this.morale.value = 0;
            this.energy.value = 0;
        } else {
            this.soldierCount.text = addressedCompany.soldierCount.ToString();
            this.morale.value = addressedCompany.morale;
            this.energy.value = addressedCompany.energy;
        }
    }

}

/*
 * Drives one musket-armed soldier through drill, firing, charging and melee by turning commands
 * into Animator triggers, with a small state graph deciding which commands are allowed and in what
 * order. A command enters through doAction, the StateGraph accepts or queues it, and perform sets
 * the trigger after a short random delay. The Animator later reports the end of the animation
 * through notifyTransitionEnd, which moves the graph into its target state and starts any queued
 * command. Alongside this, coroutines started in Start run for the soldier's lifetime: idle
 * fidgets, periodic melee-range checks, ground snapping and inspector debug fields. Melee and
 * charge state is shared with the owning Company, which is kept informed of deaths and of how many
 * soldiers are in melee.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;

[RequireComponent(typeof(Aim_Musket))]
[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(RedCoatSounds))]
public class RedCoat : Rifleman
{
    /// <summary>
    /// Each value's ToString() is used both as a transition name in the state graph and, except
    /// shoulder_arms, as an Animator trigger name. fix and bayonets are two separate words of
    /// command: fix moves Idle to Fix_wait and bayonets returns to Idle. blocked has no transition
    /// in the graph built in Awake.
    /// </summary>
    public enum Soldier_Action { shoot, make_ready, present, reload, forward, halt, fix, bayonets, unfix_bayonets, charge, charge_bayonet, shoulder_arms, blocked }
    /// <summary>
    /// reloadingState reaches this value when the musket is loaded; shootAction drops it to 0,
    /// which permits reload and forbids make_ready until it is back at 3.
    /// </summary>
    public static class ReloadingState { public const int loaded = 3; }

    #region PublicVariables
    /// <summary>
    /// rank and file are copied from the formation data by animatorUpdateDebug every 0.1 s for
    /// inspection; writing them has no effect on the formation.
    /// </summary>
    public int rank;
    public int file;
    public GameObject debugLocator;
    public string currentState;
    #endregion PublicVariables

    #region PrivateVariables
    [SerializeField] private ParticleSystem shot_particle;
    [SerializeField] private GameObject ramrod;
    /// <summary>
    /// Tracks the last command actually performed, not the graph state; aimAtTarget keeps aiming
    /// only while this stays present, and setSideStepAnimation uses it to restore aim.
    /// </summary>
    [SerializeField] private Soldier_Action lastAction = Soldier_Action.shoulder_arms;
    private Company company;
    private Aim_Musket aim_Musket;
    /// <summary>
    /// Multiplied by animationSpeed in Awake, so the serialized value is a base rate, not the final
    /// one.
    /// </summary>
    [SerializeField] private float aimSpeed = 0.1f; //animation specific
    [SerializeField] private Shot_Source shot_source;
    [SerializeField] private SpriteRenderer sprite1;
    [SerializeField] private SpriteRenderer sprite2;
    [SerializeField] private Sprite death_sprite;
    [SerializeField] private RedCoatSounds redCoatSounds;
    private FormationConstraints.SoldierData soldierData;
    #endregion PrivateVariables

    #region ReadOnly
    public bool inLoop;
    private const float speed = 5.0f;
    private const int deathAnimations = 5;
    /// <summary>
    /// Randomized in Awake to 0.88 to 1.12 and reused as the per-soldier multiplier for charge
    /// movement and marching animation speed.
    /// </summary>
    [SerializeField] private float chargeSpeed;
    public Animator animator { get; private set; }

    [SerializeField] private GameObject[] additionalScripts;

    [SerializeField] private ParentConstraint bayonetParentConstraint;
    [SerializeField] private ParentConstraint hatParentConstraint;

    /// <summary>
    /// Random value from 0.7 to 1.3, set once in Awake and fed to the Animator so soldiers of one
    /// company do not animate in unison.
    /// </summary>
    public float animationSpeed { get; private set; }
    /// <summary>
    /// Used as the upper bound of the random delay in perform, and also as a factor in charge speed
    /// and in the unbayoneted hit chance of dealDamage.
    /// </summary>
    private const float maxDifferenceAnimationSpeed = .3f;
    private bool bayonetFixed;
    #endregion ReadOnly

    #region Constants

    public const float soldierScale = .4f;
    /// <summary>
    /// 2.8 while in formation and 2 once the soldier leaves it to charge; read through
    /// meleeRange().
    /// </summary>
    private float meleeRangeVal = 2.8f;

    #endregion Constants

    #region Logs
    public List<string> log = new List<string>();
    #endregion Logs

    #region logicals
    /// <summary>
    /// True between announceMovement and stopMovement; guarded by movementSchedulingLock so a
    /// second announcement is refused.
    /// </summary>
    private bool movementScheduled = false;
    private UnityEngine.Object movementSchedulingLock = new UnityEngine.Object();
    private bool charging = false;
    private UnityEngine.Object chargingLock = new UnityEngine.Object();
    public bool isIdling = true;
    #endregion logicals

    /// <summary>
    /// Built in Awake and consulted by every command; it holds at most one pending command while an
    /// animation is in progress.
    /// </summary>
    private StateGraph stateGraph;

    /// <summary>
    /// Called with false when a charge starts, narrowing the distance at which checkForMeleeRange
    /// and charge engage.
    /// </summary>
    public void setMeleeRange(bool inFormation) {
        meleeRangeVal = inFormation ? 2.8f : 2f;
    }

    #region MonoBehaviours_Things
    /// <summary>
    /// Builds the command graph, caches components and randomizes this soldier's animation timing
    /// before any coroutine runs.
    /// </summary>
    private void Awake()
    {
        StateGraph.State idle = new StateGraph.State("Idle");
        StateGraph.State aiming = new StateGraph.State("Aiming");
        StateGraph.State charging = new StateGraph.State("Charging");
        StateGraph.State marching = new StateGraph.State("Marching");
        StateGraph.State fix_wait = new StateGraph.State("Fix_wait");
        StateGraph.State reloading = new StateGraph.State("Waiting to reload");
        StateGraph.State ready = new StateGraph.State("Ready");

        // Each Transition registers itself on its start state, so this array is the entire graph.
        // Transitions from and to idle (reload, unfix_bayonets, charge_bayonet) let a command play
        // its animation without leaving Idle. A state holds one transition per name; a second one
        // with the same name from the same state would be ignored.
        StateGraph.Transition[] transitions = {
            new StateGraph.Transition(Soldier_Action.shoot.ToString(),              aiming,     reloading),
            new StateGraph.Transition(Soldier_Action.make_ready.ToString(),         idle,       ready),
            new StateGraph.Transition(Soldier_Action.present.ToString(),            ready,      aiming),
            new StateGraph.Transition(Soldier_Action.reload.ToString(),             reloading,  idle),
            new StateGraph.Transition(Soldier_Action.reload.ToString(),             idle,       idle),
            new StateGraph.Transition(Soldier_Action.forward.ToString(),            idle,       marching),
            new StateGraph.Transition(Soldier_Action.halt.ToString(),               charging,   idle),
            new StateGraph.Transition(Soldier_Action.halt.ToString(),               marching,   idle),
            new StateGraph.Transition(Soldier_Action.fix.ToString(),                idle,       fix_wait),
            new StateGraph.Transition(Soldier_Action.bayonets.ToString(),           fix_wait,   idle),
            new StateGraph.Transition(Soldier_Action.unfix_bayonets.ToString(),     idle,       idle),
            new StateGraph.Transition(Soldier_Action.charge_bayonet.ToString(),     idle,       idle),
            new StateGraph.Transition(Soldier_Action.charge.ToString(),             idle,       charging),
            new StateGraph.Transition(Soldier_Action.charge.ToString(),             marching,   charging),
            new StateGraph.Transition(Soldier_Action.shoulder_arms.ToString(),      ready,      idle),
            new StateGraph.Transition(Soldier_Action.shoulder_arms.ToString(),      aiming,     idle),
            new StateGraph.Transition(Soldier_Action.shoulder_arms.ToString(),      reloading,  idle),
            new StateGraph.Transition(Soldier_Action.shoulder_arms.ToString(),      fix_wait,   idle),
        };
        // The graph starts and resets to idle, and forceHalt looks the state up by the name
        // "Idle", so that state must appear in some transition.
        stateGraph = new StateGraph(this,idle,transitions);

        animator = gameObject.GetComponent<Animator>();
        aim_Musket = gameObject.GetComponent<Aim_Musket>();

        // Random.value lies in 0 to 1, giving 0.7 to 1.3; for example 0.5 yields 1.0.
        animationSpeed = .7f + .6f * UnityEngine.Random.value;
        animator.SetFloat("animation_speed", animationSpeed);
        aimSpeed *= animationSpeed;

        chargeSpeed = .88f + .24f * UnityEngine.Random.value;
        animator.SetFloat("individualMarchingSpeed", chargeSpeed);

        // A new soldier starts loaded, so make_ready is allowed immediately.
        reloadingState = ReloadingState.loaded;
    }   

    /// <summary>
    /// Runs forever at 0.1 s intervals and casts soldierData to the rectangle-formation type to
    /// read rank and file.
    /// </summary>
    private IEnumerator animatorUpdateDebug() {
        while (true) {
            currentState = stateGraph.currentAction.name;
            rank = ((RectangleFormation.RectangleFormationSoldierData)soldierData).getRank();
            file = ((RectangleFormation.RectangleFormationSoldierData)soldierData).getFile();
            yield return new WaitForSeconds(0.1f);
        }
    }
    /// <summary>
    /// The four coroutines run independently; melee checks and ground snapping stop once dead is
    /// set, the other two never end on their own.
    /// </summary>
    private void Start()
    {
        StartCoroutine(startIdleAction());
        StartCoroutine(checkForMeleeRange());
        StartCoroutine(lockOnGround());
        StartCoroutine(animatorUpdateDebug());
    }

    // notifies soldier that a transition defined in the animator has outcome defined in cond
    public void notifyTransitionEnd(System.Func<string,bool> cond) {
        // The Animator calls this when an animation finishes; cond tells whether a given state
        // name matches where the animation ended.
        stateGraph.endTransition(cond);
    }
    #endregion MonoBehaviours_Things
    /// <summary>
    /// Extra gates applied by StateGraph.startTransition before a named transition is taken;
    /// returning false rejects the command silently. Side-stepping blocks every command except halt
    /// and shoulder_arms.
    /// </summary>
    public bool additionalConstraints(Soldier_Action action) {
        switch (action) {
            case Soldier_Action.unfix_bayonets:
            return bayonetFixed && !isAlreadySideStepping();
            case Soldier_Action.fix:
            return !bayonetFixed && !isAlreadySideStepping();
            case Soldier_Action.make_ready:
            // make_ready needs both a formation position from which shooting is permitted and a
            // fully loaded musket.
            return getSoldierData().satisfiesPositionConstraints(Soldier_Action.shoot) && reloadingState==ReloadingState.loaded && !isAlreadySideStepping();
            case Soldier_Action.present:
            return getSoldierData().satisfiesPositionConstraints(Soldier_Action.shoot) && !isAlreadySideStepping();
            case Soldier_Action.charge_bayonet:
            return getSoldierData().satisfiesPositionConstraints(Soldier_Action.charge_bayonet) && !isAlreadySideStepping();
            case Soldier_Action.reload:
            // With reloadingState at 3 this is false, so a loaded soldier cannot start a reload
            // from Idle.
            return reloadingState < ReloadingState.loaded && !isAlreadySideStepping();
            // Inside StateGraph these two never get here because tryStartNextTransition handles
            // them before the buffer; they are allowed for any other caller.
            case Soldier_Action.halt:
            case Soldier_Action.shoulder_arms:
            return true;
            default:
            return !isAlreadySideStepping();
        }
    }

    /// <summary>
    /// Toggles the fast side-step layer; aim is dropped while stepping and returned only if the
    /// soldier was presenting.
    /// </summary>
    public void setSideStepAnimation(bool enabled) {
        animator.SetLayerWeight(animator.GetLayerIndex("sidestep_fast"), enabled ? 1f : 0f);
        if (enabled) {
            aim_Musket.deactivateAim();
        } else if (lastAction == Soldier_Action.present) {
            aim_Musket.activateAim();
        }
    }

    public void setFallingBackAnimation(bool enabled){
        animator.SetLayerWeight(animator.GetLayerIndex("Fallingback"), enabled ? 1f : 0f);
    }
    /// <summary>
    /// Locking and checking dead keep the death sequence to one run; later calls only add a log
    /// entry.
    /// </summary>
    public override void die()
    {
        lock (this)
        {
            log.Add("died");
            if (!dead)
            {
                base.die();
                redCoatSounds.playDeath();

                hatParentConstraint.constraintActive = false;

                // Random.Range with integers excludes the upper bound, so one of death animations
                // 0 to 4 is picked.
                animator.SetInteger("action", UnityEngine.Random.Range(0, deathAnimations));
                animator.SetTrigger("die");

                animator.SetBool("dead", true);

                gameObject.GetComponent<CapsuleCollider>().enabled = false;
                aim_Musket.lockdeactivatedAim();
                // Detaching from the company transform keeps the body where it fell instead of
                // travelling with the formation.
                transform.SetParent(null);
                sprite1.sprite = death_sprite;
                sprite2.sprite = death_sprite;
                company.notifyDeadSoldier(this);
            }
        }
    }

    /// <summary>
    /// Two phases: while presenting, the aim point eases toward the target; afterwards, for two
    /// seconds, it eases toward dummyTarget while the IK weight fades out. Death or melee aborts
    /// either phase and resets the Animator.
    /// </summary>
    private IEnumerator aimAtTarget()
    {
        aim_Musket.activateAim();
        aim_Musket.setWeight(1f);
        setTarget(findAimPoint(findBestTarget()));
        while (lastAction == Soldier_Action.present)
        {
            // The lerp factor grows with the square of time since aimTimer, capped at 1. With
            // aimSpeed 0.1 it is 0.4 after 2 s and reaches 1 after about 3.16 s.
            aim_Musket.aimAt(Vector3.Lerp(aim_Musket.getCurrentPos(), targetTransform.transform.position, Mathf.Min(aimSpeed * Mathf.Pow(Time.time - aimTimer, 2), 1)));
            yield return new WaitForFixedUpdate();
            // Checked after the yield so a soldier who died or entered melee during the frame
            // stops aiming at once.
            if(dead || inMeleeCombat()){
                aim_Musket.deactivateAim();
                aim_Musket.aimAt(dummyTarget.transform);
                animator.SetTrigger("reset");
                if(targetedUnit != null){
                    setTargetedUnit(null);
                }
                yield break;
            }
        }
        // Restarts the timer so the easing and the fade below both count from the end of
        // presenting.
        aimTimer = Time.time;
        while(aimTimer > Time.time - 2.0f){
            aim_Musket.aimAt(Vector3.Lerp(aim_Musket.getCurrentPos(), dummyTarget.transform.position, Mathf.Min(aimSpeed * Mathf.Pow(Time.time - aimTimer, 2), 1)));
            // Weight falls linearly from 1 to 0 over two seconds; for example 1 s in it is 0.5.
            aim_Musket.setWeight(1-(Time.time - aimTimer)/2);
            yield return new WaitForFixedUpdate();
            if(dead || inMeleeCombat()){
                aim_Musket.deactivateAim();
                aim_Musket.aimAt(dummyTarget.transform);
                animator.SetTrigger("reset");
                if(targetedUnit != null){
                    setTargetedUnit(null);
                }
                yield break;
            }
        }
        if(targetedUnit != null){
            setTargetedUnit(null);
        }
        aim_Musket.aimAt(dummyTarget.transform);
    }

    /// <summary>
    /// Applies a command the state graph has accepted: side effects specific to the command first,
    /// then the Animator trigger and lastAction.
    /// </summary>
    private IEnumerator perform(Soldier_Action action)
    {
        log.Add(action.ToString());
        if (action != Soldier_Action.forward && action != Soldier_Action.halt)
        {
            // forward and halt fire immediately so the company moves as a block; every other
            // command is staggered by 0.01 to 0.3 s per soldier.
            float time = UnityEngine.Random.Range(0.01f, maxDifferenceAnimationSpeed); //animation specific
            yield return new WaitForSeconds(time);
        }
        if (action != Soldier_Action.present)
        {
            // The Animator's action integer picks which reload stage to play from the current
            // reloadingState.
            if (action == Soldier_Action.reload)
                animator.SetInteger("action", reloadingState);
            else if (action != Soldier_Action.bayonets && action != Soldier_Action.unfix_bayonets)
            {
                // A charge picks a new target, leaves the company transform and narrows melee
                // range before the charge coroutine moves the soldier.
                if (action == Soldier_Action.charge)
                {
                    log.Add("finding best target");
                    findBestTarget(false);
                    transform.SetParent(null);
                    setCharging(true);
                    setMeleeRange(false);
                    StartCoroutine(charge(targetedUnit));
                }
                else if (action == Soldier_Action.halt)
                {
                    // Halt ends a charge; the soldier is only detached when the company is
                    // standing still.
                    setCharging(false);
                    animator.ResetTrigger("forward");
                    if (!company.isMoving)
                    {
                        transform.SetParent(null);
                    }
                }

                else if (action == Soldier_Action.forward && !isAlreadySideStepping() && !inMeleeCombat() && !isCharging())
                {
                    // Rejoining the company transform makes the soldier move with the formation;
                    // skipped while stepping, fighting or charging.
                    transform.SetParent(company.transform);
                }
            }
        }
        isIdling = false;
        log.Add(Time.time + ": " + action);
        // shoulder_arms is played by the halt trigger, see getTriggerForAction.
        animator.SetTrigger(getTriggerForAction(action));
        lastAction = action;
    }

    private string getTriggerForAction(Soldier_Action soldier_Action)
    {
        if(soldier_Action == Soldier_Action.shoulder_arms) {
            return "halt";
        }
        return soldier_Action.ToString();
    }

    #region ScriptFunctionCalls
    /// <summary>
    /// Resets reloadingState to 0, tells the target's squad it is under fire and fires the shot at
    /// range().
    /// </summary>
    public void shootAction() {
        reloadingState = 0;
        targetedUnit.notifySquadAboutRangedFire();
        shot_particle.Play();
        redCoatSounds.playShot();
        shot_source.shoot(targetTransform.transform, range(), this);
    }
    public void startAiming() {
        StartCoroutine(aimAtTarget());
    }

    /// <summary>
    /// Entry point for commands. A command only plays when the graph starts it now; a command
    /// queued behind a running animation is started later by invokeNextAction.
    /// </summary>
    public void doAction(Soldier_Action action)
    {
        if(stateGraph.tryStartNextTransition(action)) {
            if(!died()) {
                StartCoroutine(perform(action));
            }
        }
    }
    #endregion ScriptFunctionCalls

    #region Skirmishes
    /// <summary>
    /// After the current target dies, a new melee target nearby wins; otherwise a charging soldier
    /// charges a fresh target, and a presenting soldier re-aims.
    /// </summary>
    public override void notifyTargetDeath() {
        lock(meleeTargetLock) {
            setMeleeTarget(null);
        }
        lock(targetedUnitLock) {
            setTargetedUnit(null);
        }
        Soldier newMeleeTarget;
        if(findMeleeTarget(out newMeleeTarget)) {
            setMeleeTarget(newMeleeTarget);
            engageInMelee(); 
        } else if(isCharging()) {
            lock(meleeTargetLock) {
                findBestTarget(false);
                StartCoroutine(charge(targetedUnit));
            }
        } else if(lastAction == Soldier_Action.present) {
            setTarget(findAimPoint(findBestTarget()));
        }
    }    

    public override void notifyHit(GameObject o = null) {
        if(o == null) {
            log.Add("hit something");
        } else {
            log.Add("hit a "+o.name);
        }
    }
    #endregion Skirmishes

    #region Movement
    /// <summary>
    /// Returns true only for the first caller until stopMovement runs, and turns on the side-step
    /// bool and layer as it accepts.
    /// </summary>
    public bool announceMovement()
    {
        lock (movementSchedulingLock)
        {

            if (movementScheduled)
            {
                return false;
            }
            else
            {
                setSideStepBool(true);
                animator.SetLayerWeight(animator.GetLayerIndex("sidestep"), 1);

                movementScheduled = true;
                return true;
            }
        }
    }

    /// <summary>
    /// Restores the soldier's formation rotation and clears side-stepping; when marching it calls
    /// perform(forward) directly, without going through the state graph.
    /// </summary>
    public void stopMovement(bool marching)
    {
        lock (movementSchedulingLock)
        {
            setSideStepBool(false);
            movementScheduled = false;
            transform.rotation = company.getRotationOfSoldier(this);

            setSideStepAnimation(false);

            animator.SetLayerWeight(animator.GetLayerIndex("sidestep"), 0);
            if (marching && !died())
                StartCoroutine(perform(Soldier_Action.forward));
        }
    }
    #endregion Movement

    public GameObject getScriptHolder(int index) {
        return additionalScripts[index];
    }

    /// <summary>
    /// Makes exactly one bayonet constraint source active with weight 1 and all others weight 0,
    /// keeping their order. For three sources and index 1 the result is weights 0, 1, 0. An index
    /// outside the list, such as -1, zeroes all weights and disables the constraint.
    /// </summary>
    public void parentBayonet(int index)
    {
        if (!dead)
        {
            var constraitSourceList_old = new List<ConstraintSource>();
            var constraitSourceList_new = new List<ConstraintSource>();

            bayonetParentConstraint.GetSources(constraitSourceList_old);
            for (int i = 0; i < constraitSourceList_old.Count; i++)
            {
                if (i != index)
                {
                    var source = constraitSourceList_old[i];
                    source.weight = 0;
                    constraitSourceList_new.Add(source);
                }
                // Removing index 0 on each pass empties the constraint; the sources are re-added
                // from the new list below.
                bayonetParentConstraint.RemoveSource(0);
            }
            if (index >= 0 && index < constraitSourceList_old.Count)
            {
                var source = constraitSourceList_old[index];
                source.weight = 1;
                constraitSourceList_new.Insert(index, source);
                bayonetParentConstraint.constraintActive = true;
            }
            else
            {
                bayonetParentConstraint.constraintActive = false;
            }
            for (int i = 0; i < constraitSourceList_new.Count; i++)
                bayonetParentConstraint.AddSource(constraitSourceList_new[i]);
        }
    }

    /// <summary>
    /// Must run before the soldier acts, since company and soldier data are used by most commands
    /// and coroutines.
    /// </summary>
    public void ini(Company company, FormationConstraints.SoldierData soldierData, int faction)
    {
        setSoldierData(soldierData);
        this.company = company;
        setFaction(faction);
    }
    public void setMarchingSpeed(float speed)
    {
        animator.SetFloat("marching_speed", speed);
    }

    public void setSideStepDirection(Vector2 direction){
        animator.SetFloat("sideStepDirX", direction.x);
        animator.SetFloat("sideStepDirY", direction.y);
    }

    public void setSideStepBool(bool sideStep)
    {
        animator.SetBool("sideStep", sideStep);
    }

    public bool isAlreadySideStepping()
    {
        return animator.GetBool("sideStep");
    }
    #region Idle Things
    private IEnumerator startIdleAction()
    {
        while (true)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(2, 60));
            if (stateGraph.currentAction.isName("Idle"))
            {
                animator.SetTrigger("idle_action");
            }
        }
    }
    #endregion Idle Things

    #region Getter&Setter
    public GameObject getRamrod()
    {
        return ramrod;
    }

    public FormationConstraints.SoldierData getSoldierData() {
        return soldierData;
    } 
    
    public Company getCompany(){
        return company;
    }

    public bool inMeleeCombat(){
        lock(meleeTargetLock){
            return meleeTarget != null;
        }
    }

    public bool isCharging() {
        lock(chargingLock){
            return charging;
        }
    }

    public void setBayonetFixed(bool bayonetFixed){
        this.bayonetFixed = bayonetFixed;
    }

    /// <summary>
    /// Only the first non-null data is kept; later calls are ignored, and the data gets a back
    /// reference to this soldier.
    /// </summary>
    public void setSoldierData(FormationConstraints.SoldierData soldierData) {
        if(this.soldierData == null) {
            if(soldierData != null) {
                this.soldierData = soldierData;
                soldierData.setSoldierInstance(this);
            }
        }
    }

    /// <summary>
    /// The Charging layer weight and the flag change together under the same lock so the animation
    /// matches isCharging().
    /// </summary>
    public void setCharging(bool charging) {
        lock(chargingLock) {
            animator.SetLayerWeight(animator.GetLayerIndex("Charging"), charging ? 1f : 0);
            this.charging = charging;
        }
    }

    public void setIdling(bool idling) {
        isIdling = idling;
    }

    /// <summary>
    /// Keeps the company's melee count in step: +1 when entering melee, -1 when leaving, no change
    /// when switching from one target to another.
    /// </summary>
    protected override void setMeleeTarget(Soldier newMeleeTarget){
        if(newMeleeTarget == null && meleeTarget != null) {
            company.removeSoldierInMelee();
        } else if(newMeleeTarget != null && meleeTarget == null) {
            company.addSoldierInMelee();
        }
        base.setMeleeTarget(newMeleeTarget);
    }
    #endregion Getter&Setter
    /// <summary>
    /// Runs each frame while cond holds, so it stops when the charge is halted, the soldier dies,
    /// melee begins, the target changes or the company falls back.
    /// </summary>
    private IEnumerator charge(Soldier chargeTarget){
        // chargeTarget is captured here; when notifyTargetDeath or checkForMeleeRange picks a new
        // targetedUnit, this loop ends and a new charge coroutine takes over.
        Func<bool> cond = delegate(){
            return isCharging() && !dead && !inMeleeCombat() && chargeTarget == targetedUnit && !company.isFallingBack;
        };
        if(targetedUnit == null) {
            Debug.LogError("error");
            yield break;
        }
        StartCoroutine(lookAt(targetedUnit.transform, cond));
        while(cond()){
            inLoop = true;
            // Speed factor is 0.7 plus 0.3 times energy percent, times chargeSpeed. At energy 100
            // and chargeSpeed 1 the movement value is 4 and the animation speed 1; at energy 0
            // they are 2.8 and 0.7.
            moveTowards(targetedUnit.transform.position, (.7f + maxDifferenceAnimationSpeed * company.energy / 100f) * 4f * chargeSpeed); //animation specific
            animator.SetFloat("individualMarchingSpeed", (.7f + maxDifferenceAnimationSpeed * company.energy / 100f) * chargeSpeed);
            // Reaching melee range sets a melee target, which makes cond false on the next pass.
            if(Vector3.Distance(targetedUnit.transform.position, transform.position) < meleeRange()){
                lock(meleeTargetLock){
                    setMeleeTarget(targetedUnit);
                    setTargetedUnit(null);
                    engageInMelee();
                }
            }
            yield return new WaitForEndOfFrame();
        }
    }
    public override float meleeRange()
    {
        return meleeRangeVal;
    }

    /// <summary>
    /// Clears every command trigger, sets lastAction to shoulder_arms and puts the graph back in
    /// Idle immediately, without waiting for an Animator callback.
    /// </summary>
    private void resetAnimation() {
        animator.SetTrigger("reset");
        lastAction = Soldier_Action.shoulder_arms;
        stateGraph.reset();
        animator.ResetTrigger("idle_action");
        animator.ResetTrigger("shoot");
        animator.ResetTrigger("make_ready");
        animator.ResetTrigger("present");
        animator.ResetTrigger("halt");
        animator.ResetTrigger("fix");
        animator.ResetTrigger("bayonets");
        animator.ResetTrigger("unfix_bayonets");
        animator.ResetTrigger("charge_bayonet");
        animator.ResetTrigger("charge");
        animator.ResetTrigger("shoulder_arms");
        animator.ResetTrigger("reload");
    }
    /// <summary>
    /// Each call may kill the melee target outright. Kill chance is roughly the base factor (0.5
    /// with bayonet fixed, 0.3 without) times 0.5 plus 0.5 times energy percent. At energy 100 with
    /// a bayonet it is 0.5; at energy 50 without one it is 0.225.
    /// </summary>
    public override void dealDamage(){
        float p = 1 - (animator.GetBool("bayonetFixed") ? .5f : maxDifferenceAnimationSpeed) * (.5f + .5f * (company.energy / 100f));
        if(!dead)
        {
            if(UnityEngine.Random.Range(0f,1f) > p)
            {
                lock(meleeTargetLock){
                    if(meleeTarget != null)
                        meleeTarget.die();
                }
            }
        }
    }

    /// <summary>
    /// Order matters: resetting first discards pending drill commands and graph state before the
    /// melee layer and attack loop take over.
    /// </summary>
    private void engageInMelee() {
        log.Add("entering melee combat");
        inLoop = false;
        resetAnimation();
        animator.SetLayerWeight(animator.GetLayerIndex("Melee"),1);
        setTargetedUnit(null);
        StartCoroutine(attack());
    }

    private IEnumerator lookAt(Transform target, Func<bool> condition) {
        while(condition()) {
            // The zero-length check avoids calling LookRotation with a zero direction when both
            // points coincide after alignment.
            if(Unit.alignWidthHeight(target.position) != Unit.alignWidthHeight(transform.position)) {
                transform.rotation = Quaternion.LookRotation(Unit.alignWidthHeight(target.position)-Unit.alignWidthHeight(transform.position),Vector3.up);
            }
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Every frame until death, the position is passed back through Unit.alignWidthHeight.
    /// </summary>
    private IEnumerator lockOnGround() {
        while(!dead) {
            transform.position = Unit.alignWidthHeight(transform.position);
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Swings on a random 1 to 2 s rhythm while in melee; once melee ends it drops the Melee layer
    /// and asks the company for a new formation position.
    /// </summary>
    private IEnumerator attack() {
        transform.SetParent(null);
        StartCoroutine(lookAt(meleeTarget.transform, () => {
            return !dead && inMeleeCombat();
        }));
        while(!dead && inMeleeCombat()) {
            animator.SetTrigger("melee");
            yield return new WaitForSeconds(UnityEngine.Random.Range(1f,2f));
        }
        animator.SetLayerWeight(animator.GetLayerIndex("Melee"),0);
        animator.SetBool("reset", false);
        
        company.notifyNewPosition(soldierData.getID());
    }

    /// <summary>
    /// Every 0.5 to 1.5 s, looks for a melee target when the soldier has none or the current one
    /// has moved out of range.
    /// </summary>
    private IEnumerator checkForMeleeRange()
    {
        while (!dead)
        {
            lock(meleeTargetLock){
                // Remembers whether a fight was under way so that losing a target out of range can
                // be told apart from never having had one.
                bool wasMeleeTarget = inMeleeCombat();
                if (!inMeleeCombat() || (Vector3.Distance(meleeTarget.transform.position, transform.position) > meleeRange())) {
                    var lastMeleeTarget = meleeTarget;
                    Soldier newMeleeTarget;
                    if(findMeleeTarget(out newMeleeTarget)){
                        log.Add("setting new Melee target: "+((RedCoat)newMeleeTarget).soldierData.getID());
                        setMeleeTarget(newMeleeTarget);
                        engageInMelee();
                    } else if(wasMeleeTarget) {
                        // The escaped enemy becomes the ranged target again before melee is
                        // cleared, so a charging soldier resumes the chase toward it.
                        setTargetedUnit(lastMeleeTarget);
                        setMeleeTarget(null);
                        if(isCharging()){
                            log.Add(Time.time +" starting charge from checkformeleerange with "+((RedCoat) targetedUnit).soldierData.getID());
                            StartCoroutine(charge(targetedUnit));
                        } else if(company.isStepping) {
                            company.notifyNewPosition(soldierData.getID());
                        }
                    }
                }
            }
            yield return new WaitForSeconds(UnityEngine.Random.Range(.5f, 1.5f));
        }
    }

    public override void notifySquadAboutRangedFire() {
        company.notifyAboutRangedFire();
    }

    /// <summary>
    /// Current position is either a State (settled) or a Transition (an animation in progress).
    /// Commands are applied only from a State; while a Transition runs, one command may wait in the
    /// buffer.
    /// </summary>
    public class StateGraph {
        // defines the state graph of a soldier

        public abstract class StateGraphElement{
            /// <summary>
            /// Lets callers tell a settled state from an animation in progress without type checks.
            /// </summary>
            public abstract bool isState();
            public string name {get; protected set;}
            public bool isName(string cmp){
                return name.Equals(cmp);
            }
        }

        public class State : StateGraphElement{
            public Dictionary<string, Transition> outgoingTransitions = new Dictionary<string, Transition>();

            public State(string name, Transition[] outgoingTransitions) {
                this.name = name;
                foreach (var t in outgoingTransitions){
                    this.outgoingTransitions.Add(t.name, t);
                }
            }

            public State(string name) {
                this.name = name;
            }

            /// <summary>
            /// Ignores a second transition with an existing name, so the first one registered from
            /// a state wins.
            /// </summary>
            public void addTransition(Transition transition) {
                if(!outgoingTransitions.ContainsKey(transition.name)){
                    outgoingTransitions.Add(transition.name, transition);
                }
            }

            public bool getTransition(string name, out Transition transition) {
                if(outgoingTransitions.ContainsKey(name)) {
                    transition = outgoingTransitions[name];
                    return true;
                } else {
                    transition = null;
                    return false;
                }
            }

            public override bool isState()
            {
                return true;
            }
        }

        public class Transition : StateGraphElement{
            public State start {get; private set;}
            public State end {get; private set;}

            // creates a transition from start to end
            public Transition(string name, State start, State end){
                this.name = name;
                // A null start, as used by forceHalt, builds a transition that belongs to no
                // state.
                if(start != null){
                    start.addTransition(this);
                }
                this.start = start;
                this.end = end;
            }

            public override bool isState()
            {
                return false;
            }
        }

        public StateGraphElement currentAction {get; private set;}
        private StateGraphElement startAction;
        private RedCoat soldier;
        private Dictionary<string, State> states = new Dictionary<string, State>();

        /// <summary>
        /// Holds at most one command, since the public tryStartNextTransition only adds when it is
        /// empty.
        /// </summary>
        List<RedCoat.Soldier_Action> buffer = new List<RedCoat.Soldier_Action>();

        /// <summary>
        /// Collects every state named by the transitions, keyed by name, so forceHalt can find
        /// Idle.
        /// </summary>
        public StateGraph(RedCoat soldier, StateGraphElement startAction, Transition[] transitions){
            this.soldier = soldier;
            currentAction = this.startAction = startAction;
            foreach(var t in transitions){
                if(!states.ContainsKey(t.start.name)) {
                    states.Add(t.start.name,t.start);
                }
                if(!states.ContainsKey(t.end.name)) {
                    states.Add(t.end.name,t.end);
                }
            }
        }
        /// <summary>
        /// Has no effect while already in a state. The end state is accepted under its own name or
        /// with a prime appended; on a mismatch the graph stays in the transition.
        /// </summary>
        public void endTransition(Func<string,bool> cond){
            if(!currentAction.isState()){
                var end = (currentAction as Transition).end;
                if(cond(end.name) || cond(end.name+"'")){
                    soldier.log.Add("ended action " + currentAction.name);
                    currentAction = end;
                    invokeNextAction();
                }
                else{
                    Debug.LogWarning("Tried to end transition but current transition is "+ currentAction.name + " to state " + end.name + "!");
                }
            }
        }

        /// <summary>
        /// Called once an animation ends; starts the buffered command if the graph accepts it,
        /// otherwise the command is dropped.
        /// </summary>
        private void invokeNextAction(){
            while(buffer.Count != 0){
                var action = buffer[0];
                if(tryStartNextTransition()){
                    soldier.StartCoroutine(soldier.perform(action));
                    break;
                }
            }
        }

        private bool startTransition(RedCoat.Soldier_Action action){
            if(soldier.additionalConstraints(action)){
                Transition t;
                // The cast is valid because callers only get here when currentAction.isState() is
                // true.
                if((currentAction as State).getTransition(action.ToString(), out t)){
                    currentAction = t;
                    return true;
                }
                else{
                    Debug.LogWarning("Tried to start a transition with an invalid name!");
                }
            }
            return false;
        }

        /// <summary>
        /// Jumps straight into a transition ending at Idle from whatever the current element is;
        /// the graph settles when the Animator reports reaching Idle.
        /// </summary>
        private void forceHalt() {
            currentAction = new Transition("forceHalt", null, states["Idle"]);
        }

        /// <summary>
        /// Consumes the buffered command whether or not it starts, so a rejected command is not
        /// retried.
        /// </summary>
        private bool tryStartNextTransition() {
            if(buffer.Count != 0 && currentAction.isState()) {
                var res = startTransition(buffer[0]);
                buffer.RemoveAt(0);
                return res;
            }
            return false;
        }
        public bool tryStartNextTransition(RedCoat.Soldier_Action action){
            // Halt and shoulder_arms always succeed and discard any queued command, interrupting a
            // running animation.
            if(action==RedCoat.Soldier_Action.halt || action==RedCoat.Soldier_Action.shoulder_arms){
                clearBuffer();
                forceHalt();
                return true;
            }
            // When a command is already waiting, a new one is refused rather than queued behind
            // it.
            if(buffer.Count == 0){
                buffer.Add(action);
                return tryStartNextTransition();
            }
            return false;
        }

        private void clearBuffer() {
            buffer = new List<RedCoat.Soldier_Action>();
        }

        /// <summary>
        /// Unlike forceHalt, this returns to the start state at once instead of waiting for an
        /// Animator callback.
        /// </summary>
        public void reset() {
            clearBuffer();
            currentAction = startAction;
        }

    }
}

/*
 * Runs one company of line infantry. On wake it spawns soldierCount RedCoat instances, registers
 * each with a RectangleFormation under a sequential id, places them on their assigned spots and
 * registers the company with BattleControl. Drill orders arrive as coroutines (forward, wheel,
 * march, halt, charge, fallback, turn and formation changes) that wait delayAfterOrder and then
 * change shared flags such as isMoving, isStepping, wheel_order, forward_order, isCharging and
 * isFallingBack. Update reads those flags each frame to move or rotate the company transform,
 * drain or restore energy and feed morale modifiers. Soldiers follow either by being parented to
 * the transform or through per-soldier sideStep and fallback coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;
using Random = UnityEngine.Random;


// Soldiers order
[RequireComponent(typeof(Magical_marching_synchronizer_script))]
[RequireComponent(typeof(AnimationDelegator))]
[RequireComponent(typeof(CompanyCommands))]
public class Company : Squad
{
    // Serialized attributes
    [SerializeField]
    private RectangleFormation.CommanderPos commanderPosition;

    /// <summary>
    /// Together with widthDepthRatio and commanderPosition, this configures the RectangleFormation
    /// built in Awake.
    /// </summary>
    [SerializeField]
    private RectangleFormation.WidthDepthRatioType widthDepthRatioType;

    [SerializeField]
    private float widthDepthRatio;
    
    [SerializeField]
    private GameObject[] volleyFire;
    /// <summary>
    /// Instantiated once per soldier in Awake, and the prefab must carry a RedCoat component
    /// because the GetComponent result is used without a null check.
    /// </summary>
    [SerializeField]
    private GameObject soldierPrefab;

    [SerializeField]
    private GameObject positionMarker;

    // Fatigue system
    public float energy { get; private set; } = maxEnergy;

    /// <summary>
    /// Upper bound for energy. The ratio energy/maxEnergy scales marching speed from 0.2 at zero
    /// energy to 1.0 at full, so 50 energy gives 0.2 + 0.8 * 0.5 = 0.6.
    /// </summary>
    private const float maxEnergy = 100f;

    /// <summary>
    /// Pause between an order's voice clip and its effect, which most drill coroutines wait before
    /// changing state.
    /// </summary>
    private const float delayAfterOrder = 0.75f;
    
    // Commands 
    [field: SerializeField]
    public CompanyCommands commandsPlayer { get; private set; }

    /// <summary>
    /// Started when stepping begins in forward or wheel, and stopped by halt, charge,
    /// turnFormation, fallback and retreat.
    /// </summary>
    [SerializeField]
    private AudioSource marchingSongAudio;

    /// <summary>
    /// Optional; getCamera reports whether one is assigned.
    /// </summary>
    [SerializeField]
    private CameraFollow camera;

    /// <summary>
    /// Typed as the base Formation but replaced in Awake by a RectangleFormation, so any inspector
    /// value is overwritten.
    /// </summary>
    [SerializeField]
    private FormationConstraints.Formation formation;

    /// <summary>
    /// Next soldier id. Ids start at 0 and rise by one, and they key the soldiers dictionary and
    /// identify each soldier to the formation.
    /// </summary>
    private long idSource = 0;

    /// <summary>
    /// Used as the full-energy speed for forward marching and as the reference speed when the wheel
    /// rate is derived.
    /// </summary>
    private const float maxSpeed = 1.44f; // corresponds to a 72 seconds per 90 meter interval marching speed

    /// <summary>
    /// Never assigned in this class and only read through firstLineDoesKneel.
    /// </summary>
    private bool firstLineKneel = false;
    
    /// <summary>
    /// Static, so every Company shares it; when true, getChildren returns no soldiers.
    /// </summary>
    private static bool inFormation = false;

    /// <summary>
    /// Set by forward or wheel when neither order was active, and cleared by halt, charge,
    /// turnFormation, fallback and retreat. While it is set, energy recovers at half rate.
    /// </summary>
    public bool isStepping { get; private set; }
    
    /// <summary>
    /// Set by march once a forward or wheel order exists; marching() moves the transform only while
    /// this is true.
    /// </summary>
    public bool isMoving { get; private set; }
    
    /// <summary>
    /// Makes most orders return at once. Set by fallback and retreat, and cleared by regroup only
    /// when morale is still positive.
    /// </summary>
    public bool isFallingBack { get; private set; }

    /// <summary>
    /// While true, LateUpdate recentres the company on its soldiers. Cleared by halt, fallback and
    /// retreat.
    /// </summary>
    public bool isCharging { get; private set; }

    /// <summary>
    /// Incremented and decremented under lock(this) by addSoldierInMelee and removeSoldierInMelee.
    /// </summary>
    public int numberOfSoldiersEngagedInMelee { get; private set; } = 0;
    public object numberOfSoldiersEngagedInMeleeLock = new object();


    /// <summary>
    /// Exclusive with forward_order: wheel sets this and clears forward_order, forward does the
    /// reverse, and halt-type orders clear both.
    /// </summary>
    [SerializeField]
    private bool wheel_order = false;

    /// <summary>
    /// Wheel direction read by marching(), recorded by wheel.
    /// </summary>
    [SerializeField]
    private bool left = false;

    /// <summary>
    /// When set together with isMoving, marching() translates the company straight ahead.
    /// </summary>
    [SerializeField]
    private bool forward_order = false;

    public bool firstLineDoesKneel()
    {
        return this.firstLineKneel;
    }
    
    /// <summary>
    /// Try-pattern accessor that returns false with a null out value when no camera is assigned.
    /// </summary>
    public bool getCamera(out CameraFollow camera)
    {
        if (this.camera == null)
        {
            camera = null;
            return false;
        }

        camera = this.camera;
        return true;
    }

    [Obsolete("Use the variable soldierCount instead")]
    public int getSoldierCount()
    {
        return this.soldierCount;
    }

    /// <summary>
    /// Dead soldiers stay in the dictionary, so only living soldiers whose reloadingState is loaded
    /// are counted.
    /// </summary>
    public int getNumberOfSoldiersWithLoadedGuns()
    {
        int result = 0;
        foreach (var s in soldiers.Values)
        {
            if (!s.died())
            {
                result += (s.reloadingState == RedCoat.ReloadingState.loaded) ? 1 : 0;
            }
        }

        return result;
    }

    /// <summary>
    /// The lock keeps concurrent increments from being lost. Each call must be paired with
    /// removeSoldierInMelee or the count drifts.
    /// </summary>
    public void addSoldierInMelee()
    {
        lock (this)
        {
            this.numberOfSoldiersEngagedInMelee++;
        }
    }

    public void removeSoldierInMelee()
    {
        lock (this)
        {
            this.numberOfSoldiersEngagedInMelee--;
        }
    }

    /// <summary>
    /// Every soldier ever spawned, keyed by id. Dead soldiers are kept, which is why loops check
    /// died().
    /// </summary>
    private Dictionary<long, RedCoat> soldiers = new Dictionary<long, RedCoat>();

    /// <summary>
    /// The formation is built before spawning because each soldier's data comes from
    /// formation.initializeSoldierData(id). Placement runs as a second pass once every soldier is
    /// registered.
    /// </summary>
    void Awake()
    {
        // soldierCount tracks living soldiers, and notifyDeadSoldier decrements it.
        soldierCount = initialSoldierCount;
        AnimationDelegator animationDelegator = gameObject.GetComponent<AnimationDelegator>();
        commandsPlayer = gameObject.GetComponent<CompanyCommands>();

        formation = new RectangleFormation(widthDepthRatioType, widthDepthRatio, soldierCount, commanderPosition, this);
        for (int i = 0; i < soldierCount; i++)
        {
            GameObject newSoldierInstance = Instantiate(soldierPrefab);
            // Post-increment, so the first soldier gets id 0.
            long id = idSource++;
            RedCoat soldier = newSoldierInstance.GetComponent<RedCoat>();
            soldier.ini(this, formation.initializeSoldierData(id), getFaction());
            animationDelegator.addAnimator(newSoldierInstance);
            newSoldierInstance.transform.localScale = new Vector3(RedCoat.soldierScale, RedCoat.soldierScale, RedCoat.soldierScale);
            this.soldiers.Add(id, soldier);
        }
        
        foreach (RedCoat soldier in soldiers.Values)
        {
            if (!soldier.died())
            {
                // Assigned spots are formation-local 2D offsets, and extractPosition turns them
                // into world positions relative to the company transform.
                soldier.gameObject.transform.position = extractPosition(formation.getAssignedSpot(soldier.getSoldierData()));
                soldier.gameObject.transform.rotation = getRotationOfSoldier(soldier);
            }
        }

        BattleControl.addUnit(this);
    }


    /// <summary>
    /// Order matters: movement runs first, then fatigue, whose modifier feeds the morale check. At
    /// zero or lower morale the company retreats, and retreat returns early once isFallingBack is
    /// set, so later frames do not restart it.
    /// </summary>
    void Update()
    {
        marching();
        this.updateFatigue();
        this.checkMoraleModifiers();
        if (this.morale <= 0)
        {
            this.retreat();
        }
    }

    /// <summary>
    /// LateUpdate runs after all Update calls, so charge recentring sees positions set during this
    /// frame.
    /// </summary>
    void LateUpdate()
    {
        this.updateChargeOrFallbackPosition();
    }

    /// <summary>
    /// During a charge the company follows its soldiers, and during a fallback it slides backwards
    /// at 6 units per second in its own frame. Either way the result is snapped with
    /// Unit.alignWidthHeight.
    /// </summary>
    private void updateChargeOrFallbackPosition()
    {
        if (this.isCharging)
        {
            updatePosition();
        } else if (this.isFallingBack)
        {
            this.transform.Translate(Time.deltaTime * 6 * Vector3.back, Space.Self);
        }
        this.transform.position = Unit.alignWidthHeight(this.transform.position);
    }

    /// <summary>
    /// Energy drops 1.5 per second while charging or falling back, recovers 0.5 per second while
    /// stepping and 1 per second otherwise, clamped to 0..100. For example, 10 s of charging from
    /// 100 leaves 85.
    /// </summary>
    private void updateFatigue()
    {
        if (this.isCharging || this.isFallingBack)
        {
            this.energy = Mathf.Max(0, Mathf.Min(maxEnergy, this.energy - 1.5f * Time.deltaTime));
        } else if (this.isStepping)
        {
            this.energy = Mathf.Max(0, Mathf.Min(maxEnergy, this.energy + 0.5f * Time.deltaTime));
        }
        else
        {
            this.energy = Mathf.Max(0, Mathf.Min(maxEnergy, this.energy + 1f * Time.deltaTime));
        }

        // The override modifier keyed "fatigue" is re-sent every frame, at -10 only when energy is
        // exactly 0 and otherwise 0.
        this.addMoraleModifier(new MoraleSystem.OverrideMoraleModifier(this.energy == 0 ? -10 : 0, "fatigue"));
    }

    

    /// <summary>
    /// A wheel pivots the transform around the formation's angle point, and a forward order
    /// translates along local z. With neither order set, isMoving is cleared.
    /// </summary>
    private void marching()
    {
        if (this.isMoving)
        {
            if (wheel_order)
            {
                this.formation.getAnglePoint(out var axis, out var distance, left);
                // Degrees per frame chosen so a point at distance from the axis travels at
                // maxSpeed: angle = 360 * maxSpeed * dt / (2π * distance). With distance 10 and dt
                // 0.02 that is about 0.165 degrees, and the sign flips for a left wheel.
                float speed = Time.deltaTime * 360f * maxSpeed / ((left ? -distance : distance) * (Mathf.PI * 2));
                this.transform.RotateAround(axis, Vector3.up, speed); // rotation
                foreach (var soldier in soldiers.Values)
                {
                    if (!soldier.died())
                    {
                        // Each soldier's speed is its distance from the pivot divided by distance,
                        // so soldiers further out step faster, in proportion to their radius.
                        soldier.setMarchingSpeed(Vector3.Distance(axis,
                                                     soldier.gameObject.transform.position) / distance);
                    }
                }
            } else if (forward_order)
            {
                // The speed factor runs from 0.2 at zero energy to 1.0 at full, the same factor
                // forward and march give to soldiers.
                this.transform.Translate(new Vector3(0f, 0f, (0.2f + 0.8f * this.energy / maxEnergy) * maxSpeed * Time.deltaTime));
            }
            else
            {
                this.isMoving = false;
            }
        }
    }

    /// <summary>
    /// Averages living soldiers' positions by dividing each by soldierCount, the living count. It
    /// then adds 0.8 of the formation's commander offset, rotated into world space.
    /// </summary>
    private void updatePosition()
    {
        Vector3 position = Vector3.zero;
        lock (this.soldiers)
        {
            foreach (RedCoat soldier in this.soldiers.Values)
            {
                if (!soldier.died())
                {
                    position += soldier.transform.position / soldierCount;
                }
            }
        }
        this.transform.position = position + this.transform.rotation * ( 0.8f * this.formation.getCommanderOffset());
    }
    

    /// <summary>
    /// Walks one soldier to its formation spot. It unparents the soldier, then on each fixed step
    /// either moves it at 3 units per second facing the spot (while the company moves or the spot
    /// is over 1 unit away) or plays a sideways shuffle facing the company direction. It aborts on
    /// melee, charge or fallback.
    /// </summary>
    public IEnumerator sideStep(RedCoat soldier, float delay)
    {
        soldier.log.Add("sideSteppin'");
        
        yield return new UnityEngine.WaitForSeconds(delay);
        soldier.setMeleeRange(false);
        if (soldier.inMeleeCombat() || this.isCharging || this.isFallingBack)
        {
            soldier.stopMovement(false);
            yield break;
        }
        soldier.transform.SetParent(null);

        Vector3 assignedPosition = extractPosition(this.formation.getAssignedSpot(soldier.getSoldierData())); 
        // The arrival threshold is two frame-times of distance, for example 0.04 at dt 0.02.
        while (Vector3.Distance(soldier.transform.position, assignedPosition) >
               Time.deltaTime * 2f && !soldier.died())
        {
            Vector3 direction = assignedPosition - Unit.alignWidthHeight(soldier.transform.position);
            if (this.isMoving  || direction.magnitude > 1)
            {
                soldier.setSideStepAnimation(true);
                soldier.transform.rotation = Quaternion.LookRotation(new Vector3(direction.x, 0, direction.z), Vector3.up); // set orientation
                soldier.transform.position =
                    Unit.alignWidthHeight(Time.deltaTime * 3 * Vector3.Normalize(direction) + soldier.transform.position);
                soldier.moveTowards(assignedPosition,3);
            }
            else
            {
                soldier.moveTowards(assignedPosition,1);
                soldier.setSideStepAnimation(false);
                soldier.transform.rotation = this.getRotationOfSoldier(soldier);
                // Converts the world direction into the soldier's local frame, so
                // setSideStepDirection gets a normalized (right, forward) pair.
                direction = Quaternion.Inverse(soldier.transform.rotation) * direction;
                Vector2 simplifiedDirection = new Vector2(direction.x, direction.z);
                simplifiedDirection.Normalize();
                soldier.setSideStepDirection(simplifiedDirection);
            }

            yield return new UnityEngine.WaitForFixedUpdate();
            if (soldier.inMeleeCombat() || this.isCharging|| this.isFallingBack)
            {
                soldier.stopMovement(false);
                yield break;
            }
            //extract the assigned position after each update
            assignedPosition = extractPosition(this.formation.getAssignedSpot(soldier.getSoldierData()));
        }

        // The final snap restores melee range. Parenting only while the company moves lets the
        // soldier ride along with marching().
        lock (soldier)
        {
            if (!soldier.died())
            {
                soldier.transform.position = assignedPosition;
                soldier.setMeleeRange(true);
                soldier.log.Add("should be parented to company after sidestep");

                if (this.isMoving)
                {
                    soldier.log.Add("parented to company after sidestep");
                    soldier.transform.SetParent(this.transform);
                }
            }
        }
        

        // stopMovement receives whether the company is still stepping in place.
        soldier.stopMovement(this.isStepping);
    }
    
    /// <summary>
    /// Per-soldier retreat: the soldier halts and waits the given delay, then, once out of melee,
    /// is unparented and runs along direction at 6 times its animation speed until the company
    /// stops falling back or the soldier dies. Melee pauses the run animation without ending the
    /// loop.
    /// </summary>
    public IEnumerator fallback(RedCoat soldier, float delay, Vector3 direction)
    {
        soldier.log.Add("falling back");
        soldier.doAction(RedCoat.Soldier_Action.halt);
        yield return new UnityEngine.WaitForSeconds(delay);
        soldier.setMeleeRange(false);

        while (soldier.inMeleeCombat() && this.isFallingBack)
        {
            soldier.setFallingBackAnimation(false);
            yield return new UnityEngine.WaitForEndOfFrame();
        }
        soldier.transform.SetParent(null);
        
        while (this.isFallingBack && !soldier.died())
        {
            soldier.setFallingBackAnimation(true);
            soldier.transform.rotation = Quaternion.LookRotation(direction, Vector3.up);
            // The target sits 100 units along direction and is recomputed each frame, so it stays
            // ahead of the soldier.
            soldier.moveTowards(soldier.transform.position + 100 * direction,6 * soldier.animationSpeed);
                    
            yield return new UnityEngine.WaitForEndOfFrame();
            while (soldier.inMeleeCombat() && this.isFallingBack && !soldier.died())
            {
                soldier.setFallingBackAnimation(false);
                yield return new UnityEngine.WaitForEndOfFrame();
            }
        }

        soldier.setFallingBackAnimation(false);
        
    }

    /// <summary>
    /// The decrement and formation update happen together under the formation lock. Each death also
    /// adds a -0.5 morale modifier labelled recentCasualities.
    /// </summary>
    public void notifyDeadSoldier(RedCoat soldier)
    {
        lock (this.formation)
        {
            soldierCount--;
            this.formation.notifyDeath(soldier.getSoldierData());
        }

        this.addMoraleModifier(new MoraleSystem.AddedMoraleModifier(-0.5f, "recentCasualities"));
        
    }
    
    /// <summary>
    /// Ignored while falling back; regroup clears isFallingBack before starting it.
    /// </summary>
    public IEnumerator formUp()
    {
        if (this.isFallingBack)
        {
            yield break;
        }
        yield return new WaitForSeconds(delayAfterOrder);
        this.formation.formUp();
    }

    /// <summary>
    /// Returns the company rotation for every soldier.
    /// </summary>
    public Quaternion getRotationOfSoldier(RedCoat soldier)
    {
        return this.transform.rotation;
    }

    /// <summary>
    /// Maps a formation offset (x across, y forward) to world space as the company position
    /// flattened to y=0 plus the rotated offset, then snapped. With no rotation at (5, 3, 5),
    /// offset (1, 2) gives (6, 0, 7) before alignment.
    /// </summary>
    public Vector3 extractPosition(Vector2 positionInFormation)
    {
        return Unit.alignWidthHeight(new Vector3(this.transform.position.x, 0f, this.transform.position.z) +
               this.transform.rotation * new Vector3(positionInFormation.x, 0f, positionInFormation.y));
    }
    
    /// <summary>
    /// Starts an immediate sideStep only when the soldier is out of melee and not charging, the
    /// company is not falling back, and announceMovement returns true. An unknown id makes the
    /// dictionary indexer throw.
    /// </summary>
    public void notifyNewPosition(long id)
    {
        if (this.soldiers[id].inMeleeCombat() == false && this.soldiers[id].isCharging() == false && this.isFallingBack == false &&  this.soldiers[id].announceMovement())
        {
            this.soldiers[id].log.Add("starting to take in new position");
            StartCoroutine(this.sideStep(this.soldiers[id], 0f));
        }
    }

    public IEnumerator changeFormation(FormationConstraints.FormationChangeData fcd)
    {
        if (this.isFallingBack)
        {
            yield break;
        }
        yield return new WaitForSeconds(delayAfterOrder);
        this.formation.changeFormation(fcd);
    }

    /// <summary>
    /// Stops all marching, shifts the transform by the formation's turn offset in local space, then
    /// rotates it 90 degrees, negative for left.
    /// </summary>
    public IEnumerator turnFormation(FormationConstraints.Eyes eyes)
    {
        if (this.isFallingBack)
        {
            yield break;
        }
        yield return new WaitForSeconds(delayAfterOrder);
        if (this.isStepping)
        {
            this.marchingSongAudio.Stop();
            if (this.forward_order || this.wheel_order)
            {
                foreach (RedCoat soldier in this.soldiers.Values)
                {
                    soldier.setMarchingSpeed(0f);
                    soldier.transform.SetParent(null);
                }
            }
        }
        this.isMoving = this.wheel_order = this.forward_order = this.isStepping = false;

        this.transform.Translate(this.formation.turn(eyes));
        this.transform.Rotate(new Vector3(0f, eyes == FormationConstraints.Eyes.left ? -90 : 90, 0));
    }

    /// <summary>
    /// Reshapes to depthOnly with value 2 through the same changeFormation path as other orders.
    /// </summary>
    public IEnumerator formLine()
    {
        yield return new WaitForSeconds(delayAfterOrder);
        this.formation.changeFormation(
            new RectangleFormation.RectangleFormationChangeData(RectangleFormation.WidthDepthRatioType.depthOnly, 2f));
    }

    public IEnumerator formColumn()
    {
        yield return new WaitForSeconds(delayAfterOrder);
        this.formation.changeFormation(
            new RectangleFormation.RectangleFormationChangeData(RectangleFormation.WidthDepthRatioType.widthOnly, 5f));
    }

    /// <summary>
    /// Plays the voice clip named after the enum value, waits, then passes the order to every
    /// living soldier.
    /// </summary>
    public IEnumerator action(RedCoat.Soldier_Action order)
    {
        if (this.isFallingBack)
        {
            yield break;
        }
        this.commandsPlayer.playClipForAction(order.ToString()); 
        yield return new WaitForSeconds(delayAfterOrder);
        foreach (RedCoat soldier in this.soldiers.Values)
        {
            if (!soldier.died())
            {
                soldier.doAction(order);
            }
        }
    }

    public void shoot()
    {
        if (this.isFallingBack)
        {
            return;
        }
        StartCoroutine(this.action(RedCoat.Soldier_Action.shoot));
    }

    /// <summary>
    /// From rest it issues a forward action and starts the marching song. march starts before
    /// wheel_order is set, but its own delayAfterOrder wait means it reads the flag after this
    /// coroutine sets it. Soldier speeds are zeroed here because marching() supplies per-soldier
    /// wheel speeds.
    /// </summary>
    public IEnumerator wheel(bool left)
    {
        if (this.isFallingBack || this.isCharging)
        {
            yield break;
        }
        
        if(left)
            this.commandsPlayer.playClipForAction("left_wheel");
        else
        {
            this.commandsPlayer.playClipForAction("right_wheel");
        }

        if (!this.wheel_order && !this.forward_order)
        {
            StartCoroutine(this.action(RedCoat.Soldier_Action.forward));
        }
        yield return new WaitForSeconds(delayAfterOrder);
        if (!this.isMoving)
        {
            StartCoroutine(this.march());
        }

        if (!this.wheel_order && !this.forward_order)
        {
            this.marchingSongAudio.Play();
            this.isStepping = true;
        }
        foreach (RedCoat soldier in this.soldiers.Values)
        {
            if (!soldier.died())
            {
                soldier.setMarchingSpeed(0f);
            }
        }
        
        this.wheel_order = true;
        this.forward_order = false;
        this.left = left;
    }

    /// <summary>
    /// From rest it gives the forward action and starts stepping, while after a wheel it only plays
    /// a clip. If already moving, soldiers get the fatigue-scaled speed; otherwise they get 0 and
    /// step in place until march.
    /// </summary>
    public IEnumerator forward()
    {
        if (this.isFallingBack || this.isCharging)
        {
            yield break;
        }
        if (!this.wheel_order && !this.forward_order){
            StartCoroutine(this.action(RedCoat.Soldier_Action.forward));
        }
        yield return new WaitForSeconds(delayAfterOrder);
        if (!this.wheel_order && !this.forward_order)
        {
            this.marchingSongAudio.Play();
            this.isStepping = true;
        } else if (this.wheel_order)
        {
            this.commandsPlayer.playClipForAction("forward");
        }
        this.wheel_order = false;
        this.forward_order = true;

        if (this.isMoving)
        {
            foreach (RedCoat soldier in this.soldiers.Values)
            {
                if (!soldier.died())
                {
                    soldier.setMarchingSpeed(0.2f + 0.8f * this.energy / maxEnergy);
                }
            }
        }
        else
        {
            foreach (RedCoat soldier in this.soldiers.Values)
            {
                if (!soldier.died())
                {
                    soldier.setMarchingSpeed(0f);
                }
            }
        }
    }

    /// <summary>
    /// Stops any marching, sets isCharging, then unparents each living soldier and starts
    /// ensureCharge for it.
    /// </summary>
    public IEnumerator charge()
    {
        if (this.isFallingBack || this.isCharging)
        {
            yield break;
        }
        this.commandsPlayer.playClipForAction("charge"); 
        yield return new WaitForSeconds(delayAfterOrder);
        if (this.isStepping)
        {
            this.marchingSongAudio.Stop();
            
            if (this.forward_order || this.wheel_order)
            {
                foreach (RedCoat soldier in this.soldiers.Values)
                {
                    soldier.setMarchingSpeed(0f);
                }
            }
            this.isMoving = this.wheel_order = this.forward_order = this.isStepping = false;
        }

        this.isCharging = true;
        foreach (RedCoat soldier in this.soldiers.Values)
        {
            if (!soldier.died())
            {
                soldier.transform.SetParent(null);
                StartCoroutine(this.ensureCharge(soldier));
            }
           
        }
    }

    /// <summary>
    /// Re-issues the charge action once per second until the soldier reports charging, dies, or the
    /// company charge ends.
    /// </summary>
    private IEnumerator ensureCharge(RedCoat soldier)
    {
        while(this.isCharging && !soldier.isCharging() && !soldier.died())
        {
            soldier.doAction(RedCoat.Soldier_Action.charge);
            yield return new WaitForSeconds(1f);
        }
    }
    /// <summary>
    /// Takes effect only when a wheel or forward order is pending. Wheel leaves speeds to
    /// marching(), while forward sets the fatigue-scaled speed as it stands at this moment.
    /// </summary>
    public IEnumerator march()
    {
        if (this.isFallingBack)
        {
            yield break;
        }
        this.commandsPlayer.playClipForAction("march");
        yield return new WaitForSeconds(delayAfterOrder);
        
        if (this.wheel_order)
        {
            this.isMoving = true;
            foreach (RedCoat soldier in this.soldiers.Values)
            {
                if (!soldier.died())
                {
                    soldier.doAction(RedCoat.Soldier_Action.halt);
                }
            }
        }
        else if (this.forward_order)
        {
            this.isMoving = true;
            foreach (RedCoat soldier in this.soldiers.Values)
            {
                if (!soldier.died())
                {
                    soldier.doAction(RedCoat.Soldier_Action.halt);
                    soldier.setMarchingSpeed(0.2f + 0.8f * this.energy / maxEnergy);
                }
            }
        }
        
    }

    /// <summary>
    /// Clears all movement flags and ends any charge. Soldiers are unparented only if stepping with
    /// a forward or wheel order.
    /// </summary>
    public IEnumerator halt()
    {
        if (this.isFallingBack)
        {
            yield break;
        }
        StartCoroutine(this.action(RedCoat.Soldier_Action.halt));
        yield return new WaitForSeconds(delayAfterOrder);
        
        if (this.isStepping)
        {
            this.marchingSongAudio.Stop();
            if (this.forward_order || this.wheel_order)
            {
                foreach (RedCoat soldier in this.soldiers.Values)
                {
                    soldier.setMarchingSpeed(0f);
                    soldier.transform.SetParent(null);
                }
            }
        }
        this.isMoving = this.wheel_order = this.forward_order = this.isStepping = false;
        if (this.isCharging)
        {
            this.isCharging = false;
        }
    }

    /// <summary>
    /// Stops everything and gives each living soldier its own fallback coroutine, with a random 0.1
    /// to 1 s delay, along the company's backward direction. It then schedules regroup.
    /// </summary>
    public IEnumerator fallback()
    {
        if (this.isFallingBack)
        {
            yield break;
        }
        yield return new WaitForSeconds(delayAfterOrder);
       
        if (this.isStepping)
        {
            this.marchingSongAudio.Stop();
            if (this.forward_order || this.wheel_order)
            {
                foreach (RedCoat soldier in this.soldiers.Values)
                {
                    
                    soldier.setMarchingSpeed(0f);
                    soldier.transform.SetParent(null);
                }
            }
        }
        this.isMoving = this.wheel_order = this.forward_order = this.isStepping = this.isCharging = false;

        this.isFallingBack = true;
        foreach (RedCoat soldier in this.soldiers.Values)
        {
            if (!soldier.died())
            {
                StartCoroutine(this.fallback(soldier, Random.Range(0.1f, 1f), this.transform.rotation * Vector3.back));
            }
        }

        StartCoroutine(this.regroup());
    }

    /// <summary>
    /// After 10 s, ends the fallback and forms up only if morale is positive; otherwise
    /// isFallingBack stays set.
    /// </summary>
    private IEnumerator regroup()
    {
        yield return new WaitForSeconds(10f);
        if (this.morale > 0f)
        {
            this.isFallingBack = false;
            StartCoroutine(this.formUp());
        }
    }

    /// <summary>
    /// Unlike fallback, this does not wait delayAfterOrder and schedules no regroup.
    /// </summary>
    public void retreat()
    {
        if (this.isFallingBack)
        {
            return;
        }

        if (this.isStepping)
        {
            this.marchingSongAudio.Stop();
        }
        this.isMoving = this.wheel_order = this.forward_order = this.isStepping = this.isCharging = false;

        this.isFallingBack = true;
        foreach (RedCoat soldier in this.soldiers.Values)
        {
            if (!soldier.died())
            {
                StartCoroutine(this.fallback(soldier, Random.Range(0.1f, 1f), this.transform.rotation * Vector3.back));
            }
        }
    }

    /// <summary>
    /// With inFormation false, result holds the living soldiers and false is returned. With it
    /// true, result stays empty and the return value reports whether any soldier entries exist.
    /// </summary>
    public override bool getChildren(out List<Soldier> result)
    {
        result = new List<Soldier>();
        if (inFormation)
        {
            return this.soldiers.Count != 0;
        }
        foreach (RedCoat soldier in this.soldiers.Values)
        {
            if (!soldier.died())
            {
                // don't add dead soldiers
                result.Add(soldier);
            }
        }

        return false;
    }


    /// <summary>
    /// Each ranged-fire notification costs 0.1 morale.
    /// </summary>
    public override void notifyAboutRangedFire()
    {
        this.addMoraleModifier(new MoraleSystem.AddedMoraleModifier(-0.1f, "rangedFire"));
    }
}

/*
 * Gives soldiers ranged target selection and aiming. findBestTarget scores every living enemy
 * soldier with aimVal, the product of direction, distance and, when ranged, apparent size. It
 * keeps them in a list sorted from the highest score down, seeded with the dummy target at score
 * 0. The top entry becomes the targeted unit, which registers this soldier as one of its
 * attackers. setTarget places the aim marker at a given point and parents it to that top entry.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Rifleman : Soldier {
    [field: SerializeField] protected Soldier targetedUnit { get; private set; }

    protected float aimTimer;
    /// <summary>
    /// Rebuilt on each findBestTarget call; setTarget reads its first entry, so findBestTarget must
    /// have run first.
    /// </summary>
    private List<OrderedListElement> targets;
    [SerializeField] protected GameObject targetTransform;
    protected Object targetedUnitLock = new Object();

    protected Soldier findBestTarget(bool ranged = true) {
        List<Soldier> targetUnits = BattleControl.getAllEnemySoldiers(getFaction());
        targets = new List<OrderedListElement>();
        // The dummy sits at score 0, and a real target goes ahead of it only with a strictly
        // higher score, so the dummy is chosen when no enemy scores above zero.
        addElement(new OrderedListElement(dummyTarget, 0));
        foreach (Soldier u in targetUnits) {
            if (!u.died())
                addElement(u, ranged);
        }

        setTargetedUnit(targets[0].getTroop());
        ((RedCoat)this).log.Add("attacking " + (targetedUnit as RedCoat)?.getSoldierData().getID().ToString() + " from ranged");
        return targetedUnit;
    }

    public virtual float range() {
        return 500;
    }

    protected bool hasRangedTarget() {
        return targetedUnit != null;
    }

    /// <summary>
    /// Takes a random point in the target's box. It then intersects the vertical plane through this
    /// soldier's facing line (the plane's normal is its left direction) with each of the two
    /// diagonals spanned by the target's corner points. If a hit lies on a diagonal, the result is
    /// a random blend of that hit and the random point; otherwise it is just the random point.
    /// </summary>
    protected Vector3 findAimPoint(Unit tg) {
        Vector3 pt = getRandomPointInSpace(tg);
        Vector3[] cp = tg.getCornerPoints();
        Vector4 pe = Util.getPlaneEquation(gameObject.transform.position, gameObject.transform.rotation * Vector3.left);
        Vector3 pv = Util.getPlaneVectorIntersection(pe, cp[0], cp[1] - cp[0]);
        float dist = Vector3.Distance(cp[0], cp[1]);
        // A hit counts as on the diagonal when it is closer than the diagonal's length to both
        // ends.
        if (pv.x != float.NaN && pv.y != float.NaN && pv.z != float.NaN &&
            Vector3.Distance(pv, cp[0]) < dist && Vector3.Distance(pv, cp[1]) < dist)
            return Vector3.Lerp(pv, pt, Random.value);

        pv = Util.getPlaneVectorIntersection(pe, cp[2], cp[3] - cp[2]);
        dist = Vector3.Distance(cp[2], cp[3]);
        if (pv.x != float.NaN && pv.y != float.NaN && pv.z != float.NaN &&
            Vector3.Distance(pv, cp[2]) < dist && Vector3.Distance(pv, cp[3]) < dist)
            return Vector3.Lerp(pv, pt, Random.value);

        return pt;
    }

    /// <summary>
    /// The box is centred on the target horizontally and rises from its position by its height;
    /// each axis gets its own uniform random fraction.
    /// </summary>
    protected Vector3 getRandomPointInSpace(Unit tg) {
        Vector3[] sideVectors = new Vector3[3];
        sideVectors[0] = tg.transform.rotation * (tg.getWidth() * Vector3.right);
        sideVectors[1] = tg.transform.rotation * (tg.getHeight() * Vector3.up);
        sideVectors[2] = tg.transform.rotation * (tg.getLength() * Vector3.forward);

        Vector3 pos = tg.transform.position - 0.5f * (sideVectors[0] + sideVectors[2]);

        for (int i = 0; i < 3; i++) {
            float factor = Random.value;
            pos += factor * sideVectors[i];
        }
        return pos;
    }

    protected void setTarget(Vector3 position) {
        // Records when this aim began.
        aimTimer = Time.time;
        targetTransform.transform.position = position;
        // Parenting while keeping the world position makes the marker follow the top-ranked target
        // as it moves.
        targetTransform.transform.SetParent(targets[0].getTroop().transform, true);
    }

    /// <summary>
    /// The reloading state only moves forward; a lower or equal state is ignored.
    /// </summary>
    public void setReloadingState(int state) {
        if (state > reloadingState) {
            reloadingState = state;
        }
    }

    /// <summary>
    /// Inserts before the first entry with a lower score, keeping descending order; a tie goes
    /// after existing equal scores, so [5,3,0] plus 3 gives [5,3,3,0].
    /// </summary>
    public void addElement(OrderedListElement newElement) {
        int t = 0;
        foreach (OrderedListElement tg in targets) {
            if (newElement.getValue() > tg.getValue()) {
                targets.Insert(t, newElement);
                return;
            }
            t++;
        }
        targets.Add(newElement);
    }

    public void addElement(Soldier tg, bool ranged) {
        addElement(new OrderedListElement(tg, aimVal(tg, ranged)));
    }

    /// <summary>
    /// Ranged scoring gives zero for targets 90 degrees or more off the aim line. Otherwise it is
    /// the offset ratio minus sideways distance over distance along the line, floored at zero. A
    /// target 10 ahead and 5 aside scores 1 - 0.5 = 0.5 with the default ratio of 1, and reaches 0
    /// at 45 degrees. Melee scoring is the inverse of the angle.
    /// </summary>
    public float dirVal(Vector3 targetPosition, Vector3 aimDirection, bool ranged) {
        if (ranged) {
            if (Vector3.Angle(aimDirection, targetPosition - gameObject.transform.position) >= 90)
                return 0;

            Vector3 nearestPoint = Util.FindNearestPointOnLine(gameObject.transform.position, aimDirection, targetPosition); //nearest point on aiming line
            return Mathf.Max(offset_distance_ratio() - Vector3.Distance(nearestPoint, targetPosition) /
                    Mathf.Max(Vector3.Distance(nearestPoint, gameObject.transform.position), 1e-5f)
                , 0);
        }

        return 1 / Vector3.Angle(aimDirection, targetPosition - transform.position);
    }

    /// <summary>
    /// Same scoring as the overload above, using this soldier's own forward direction as the aim
    /// line.
    /// </summary>
    public float dirVal(Vector3 targetPosition, bool ranged) {
        if (ranged) {
            if (Vector3.Angle(gameObject.transform.rotation * Vector3.forward, targetPosition - gameObject.transform.position) >= 90)
                return 0;

            Vector3 nearestPoint = Util.FindNearestPointOnLine(gameObject.transform.position, gameObject.transform.rotation * Vector3.forward, targetPosition);
            return Mathf.Max(offset_distance_ratio() - Vector3.Distance(nearestPoint, targetPosition) /
                    Mathf.Max(Vector3.Distance(nearestPoint, gameObject.transform.position), 1e-5f)
                , 0);
        }

        return 1 / Vector3.Angle(transform.rotation * Vector3.forward, targetPosition - transform.position);
    } //helps to determine which target is more likely to be shot first


    /// <summary>
    /// The ranged score falls linearly from 1 at zero distance to 0 at range(), so 100 out of 500
    /// gives 0.8; melee uses inverse distance.
    /// </summary>
    public float distanceVal(Vector3 targetPosition, bool ranged) {
        if (ranged)
            return Mathf.Max(0, range() - Vector3.Distance(targetPosition, gameObject.transform.position)) / range();
        return 1 / Vector3.Distance(targetPosition, gameObject.transform.position);
    } //helps to determine which target is more likely to be shot first

    /// <summary>
    /// Footprint width across the line of sight times height; a default unit seen along its forward
    /// axis gives 0.35 times 1.8, or 0.63.
    /// </summary>
    public float sizeVal(Unit target) {
        Vector3 dir = Vector3.Normalize(target.transform.position - gameObject.transform.position);
        float width = Mathf.Abs(target.getWidth() * Vector3.Dot(target.transform.rotation * Vector3.forward, dir))
                    + Mathf.Abs(target.getLength() * Vector3.Dot(target.transform.rotation * Vector3.right, dir));
        float height = target.getHeight();
        return width * height;
    } //helps to determine which target is more likely to be shot first

    /// <summary>
    /// A product of the factors, so any zero factor rules the target out; melee leaves size out.
    /// </summary>
    public float aimVal(Unit target, bool ranged) {
        return
            dirVal(target.transform.position, gameObject.transform.rotation * Vector3.forward, ranged) *
            distanceVal(target.transform.position, ranged) *
            (ranged ? sizeVal(target) : 1);
    }

    /// <summary>
    /// Moves this soldier from the old target's attacker list to the new one's, skipping null on
    /// either side, so each target knows who is aiming at it.
    /// </summary>
    protected virtual void setTargetedUnit(Soldier newTargetedUnit) {
        if (targetedUnit != null) {
            targetedUnit.removeAttacker(this);
        }
        if (newTargetedUnit != null) {
            newTargetedUnit.addAttacker(this);
        }
        targetedUnit = newTargetedUnit;
    }

    public class OrderedListElement {
        private Soldier tg;
        private float value;

        public OrderedListElement(Soldier tg, float value) {
            this.tg = tg;
            this.value = value;
        }

        public Soldier getTroop() {
            return tg;
        }

        public float getValue() {
            return value;
        }

        public void setValue(float newVal) {
            value = newVal;
        }
    }
}

/*
 * Base for individual soldiers: it tracks death, the melee target and the attacker list, and moves
 * soldiers across the terrain. Targeting code registers and unregisters itself through addAttacker
 * and removeAttacker. die uses that list to tell each attacker that its target is gone.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Soldier : Unit {
    [field: SerializeField] protected Soldier meleeTarget { get; private set; }

    protected bool dead;
    [SerializeField] protected DummyTarget dummyTarget;
    protected Object meleeTargetLock = new Object();

    public bool died() {
        return dead;
    }

    /// <summary>
    /// The dead flag makes repeated calls do nothing. Attackers are copied first, so changes to the
    /// attacker list during notification cannot disturb the loop.
    /// </summary>
    public virtual void die() {
        if (!dead) {
            dead = true;
            Soldier[] attacker = new Soldier[this.attacker.Count];
            this.attacker.CopyTo(attacker);
            setMeleeTarget(null);
            foreach (Soldier u in attacker) {
                u.notifyTargetDeath();
            }
        }
    }

    /// <summary>
    /// Returns the first living enemy within melee range in list order, not the nearest; with no
    /// match, target is null and the result is false.
    /// </summary>
    protected bool findMeleeTarget(out Soldier target) {
        List<Soldier> targetUnits = BattleControl.getAllEnemySoldiers(getFaction());
        foreach (Soldier tu in targetUnits) {
            if (!tu.died() && Vector3.Distance(tu.transform.position, transform.position) <= meleeRange()) {
                ((RedCoat)this).log.Add("attacking " + ((RedCoat)tu).getSoldierData().getID().ToString() + " from melee");
                target = tu;
                return true;
            }
        }
        target = null;
        return false;
    }

    public void addAttacker(Soldier u) {
        attacker.Add(u);
    }

    public void removeAttacker(Soldier u) {
        attacker.Remove(u);
    }

    public virtual float meleeRange() {
        return 2;
    }

    /// <summary>
    /// Steps by speed times frame time (speed 1 at 0.02 s moves 0.02) and snaps onto the target,
    /// returning true, once within one step; Y is set to the terrain height in both branches.
    /// </summary>
    public bool moveTowards(Vector3 target, float speed = 1) {
        if (Vector3.Distance(target, transform.position) <= speed * Time.deltaTime) {
            transform.position = alignWidthHeight(target);
            return true;
        } else {
            transform.position = alignWidthHeight(transform.position + speed * Time.deltaTime * Vector3.Normalize(target - transform.position));
            return false;
        }
    }

    /// <summary>
    /// Keeps attacker lists in sync the same way the ranged target setter does.
    /// </summary>
    protected virtual void setMeleeTarget(Soldier newMeleeTarget) {
        if (meleeTarget != null) {
            meleeTarget.removeAttacker(this);
        }
        if (newMeleeTarget != null) {
            newMeleeTarget.addAttacker(this);
        }
        meleeTarget = newMeleeTarget;
    }

    public abstract void notifySquadAboutRangedFire();

    public abstract void notifyHit(GameObject o = null);

    public abstract void dealDamage();

    public abstract void notifyTargetDeath();
}

/*
 * Holds a squad's soldier counts and morale. checkMoraleModifiers rebuilds morale from baseMorale
 * plus the sum of all modifiers, and checkMoraleModifiersCoroutine runs it every frame. Modifiers
 * with the same runtime type and description merge instead of stacking.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public abstract class Squad : Unit {
    [SerializeField] protected float baseMorale;
    [SerializeField] protected int initialSoldierCount;
    public int soldierCount { get; protected set; }
    public float morale { get; protected set; } = 100;

    public List<string> names = new List<string>();

    public abstract bool getChildren(out List<Soldier> result);

    public abstract void notifyAboutRangedFire();

    /// <summary>
    /// Merges into an existing modifier of exactly the same type and description, otherwise appends
    /// the new one.
    /// </summary>
    public void addMoraleModifier(MoraleSystem.MoraleModifier newMoraleModifier) {
        foreach (MoraleSystem.MoraleModifier bmm in moraleModifiers) {
            if (bmm.GetType() == newMoraleModifier.GetType() && bmm.description.Equals(newMoraleModifier.description)) {
                bmm.combine(newMoraleModifier);
                return;
            }
        }

        moraleModifiers.Add(newMoraleModifier);
    }

    protected IEnumerator checkMoraleModifiersCoroutine() {
        while (true) {
            checkMoraleModifiers();
            yield return new WaitForEndOfFrame();
        }
    }

    protected void checkMoraleModifiers() {
        // Once morale reaches zero or below it is no longer recomputed, so a broken squad stays
        // broken.
        if (morale > 0) {
            // Integer arithmetic: 80 of 100 soldiers gives -20, while 75 of 90 gives 7500/90 = 83,
            // so -17.
            addMoraleModifier(new MoraleSystem.OverrideMoraleModifier(100 * soldierCount / initialSoldierCount - 100, "totalCasualities"));
            names = new List<string>();
            morale = baseMorale;
            foreach (MoraleSystem.MoraleModifier bmm in moraleModifiers) {
                morale += bmm.value;
                // Fading comes after the value is summed, so this frame uses the value from before
                // the fade.
                bmm.fadeModifier(Time.deltaTime);
                names.Add(bmm.description);
            }
            names.Add(morale.ToString());
            // Drops modifiers that have reached zero, including the casualty one while no losses
            // have occurred; that one is added again next frame.
            moraleModifiers.RemoveAll(MoraleSystem.canBeRemoved);
        }
    }
}

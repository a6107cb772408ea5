/*
 * Base for anything that can be targeted. It carries the faction, the attacker and morale-modifier
 * lists, and a box size that defaults to one soldier's and can be overridden by subclasses. It
 * also sets positions onto the battle terrain's sampled height.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Unit : MonoBehaviour {
    /// <summary>
    /// Default box of one soldier, which the virtual getters return unless a subclass overrides
    /// them.
    /// </summary>
    public const float width = 0.35f;
    public const float length = 0.35f;
    public const float height = 1.8f;

    [SerializeField] protected int faction;
    protected List<Soldier> attacker = new List<Soldier>();
    protected List<MoraleSystem.MoraleModifier> moraleModifiers = new List<MoraleSystem.MoraleModifier>();

    public int reloadingState { get; protected set; }

    public virtual float getWidth() {
        return width;
    }

    public virtual float getLength() {
        return length;
    }

    public virtual float getHeight() {
        return height;
    }

    public virtual float offset_distance_ratio() {
        return 1;
    }


    public int getFaction() {
        return faction;
    }

    public void setFaction(int faction) {
        this.faction = faction;
    }

    /// <summary>
    /// Four corners at half the height above the position, rotated with the unit; indices 0 and 1,
    /// and 2 and 3, are opposite corners, so each pair spans a diagonal.
    /// </summary>
    public Vector3[] getCornerPoints() {
        Vector3[] cornerPoints = new Vector3[] {
            gameObject.transform.position + gameObject.transform.rotation * (0.5f*new Vector3(getWidth(), getHeight(), getLength())),
            gameObject.transform.position + gameObject.transform.rotation * (0.5f*new Vector3(-getWidth(), getHeight(), -getLength())),
            gameObject.transform.position + gameObject.transform.rotation * (0.5f*new Vector3(-getWidth(), getHeight(), getLength())),
            gameObject.transform.position + gameObject.transform.rotation * (0.5f*new Vector3(getWidth(), getHeight(), -getLength())),
        };
        return cornerPoints;
    }

    public virtual bool isRealTarget() {
        return true;
    }

    /// <summary>
    /// Keeps X and Z and replaces Y with the terrain height sampled at them.
    /// </summary>
    public static Vector3 alignWidthHeight(Vector3 position) {
        return Util.setYValueOfVector(position, getHeightAtPosition(position.x, position.z));
    }

    public static float getHeightAtPosition(float x, float z) {
        return BattleControl.getTerrain().SampleHeight(new Vector3(x, 0, z));
    }
}

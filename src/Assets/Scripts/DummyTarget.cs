/*
 * A Soldier with zero height, length and width that reports it is not a real target, and does
 * nothing when hit, damaged or notified.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class DummyTarget : Soldier
{
    public override float getHeight() { return 0f; }

    public override float getLength() { return 0f; }

    public override float getWidth() { return 0f; }

    public override bool isRealTarget()
    {
        return false;
    }

    public override void notifySquadAboutRangedFire()
    {
    }

    public override void notifyHit(GameObject o = null)
    {
    }

    public override void dealDamage()
    {
    }

    public override void notifyTargetDeath()
    {
    }
}

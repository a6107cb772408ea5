/*
 * Base for per-step actions that run as coroutines, each delayed by an Inspector-set secondsDelay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class Delegator : MonoBehaviour
{
        [SerializeField] protected float secondsDelay;
        public abstract IEnumerator invokeStep(int optionalArgument = 0);
}

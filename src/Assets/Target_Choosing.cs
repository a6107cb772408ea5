/*
 * Keeps a list of units sorted by score from the highest down, and offers a helper that projects a
 * point onto a line.
 */
using System.Collections.Generic;
using UnityEngine;

public class Target_Choosing : MonoBehaviour {
    private List<OrderedListElement> targets = new List<OrderedListElement>();
    /// <summary>
    /// Inserts before the first lower score, so a tie goes after existing equal scores.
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


    /// <summary>
    /// direction is a copy, so normalizing it leaves the caller's vector untouched; origin 0,
    /// direction (2,0,0) and point (3,4,0) give (3,0,0).
    /// </summary>
    public Vector3 FindNearestPointOnLine(Vector3 origin, Vector3 direction, Vector3 point) {
        //Get heading
        direction.Normalize();
        float lamtha = Vector3.Dot(point - origin, direction);
        return origin + direction * lamtha;
    }


    public class OrderedListElement {
        private Unit tg;
        private float value;
        public OrderedListElement(Unit tg, float value) {
            this.tg = tg;
            this.value = value;
        }

        public Unit getTroop() {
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

/*
 * Defines the abstract contracts for formations and their per-soldier data. A Formation assigns
 * each soldier a 2D spot, reacts to deaths, re-forms, turns and changes shape. SoldierData holds a
 * soldier's id and linked RedCoat and decides whether its position allows an action.
 * FormationChangeData is an empty base that concrete formations subclass to carry their own
 * parameters.
 */
using UnityEngine;

public class FormationConstraints : MonoBehaviour
{
    public enum Eyes { left, right}

    public abstract class SoldierData
    {
        public abstract bool satisfiesPositionConstraints(RedCoat.Soldier_Action action);

        protected long id;
        protected RedCoat soldierInstance;

        public long getID()
        {
            return id;
        }

        public RedCoat getSoldierInstance()
        {
            return soldierInstance;
        }

        public void setSoldierInstance(RedCoat soldierInstance)
        {
            // Binds once: later calls and null are ignored, and the RedCoat gets a back-link to
            // this data.
            if (this.soldierInstance == null && soldierInstance != null)
            {
                this.soldierInstance = soldierInstance;
                soldierInstance.setSoldierData(this);
            }
        }
    }

    public abstract class FormationChangeData { }

    public abstract class Formation
    {
        protected float spacingX = 0.8f;
        protected float spacingY = 0.8f;

        protected Company company;

        protected abstract void switchCameraToNextSoldier(CameraFollow camera);

        public abstract SoldierData initializeSoldierData(long id);

        public abstract Vector2 getAssignedSpot(SoldierData soldier);
        public abstract void notifyDeath(SoldierData soldier);

        public abstract void formUp();

        public abstract void getAnglePoint(out Vector3 anglePoint, out float length, bool left);

        public abstract Vector3 turn(Eyes direction);

        public abstract void changeFormation(FormationChangeData formationChangeData);

        public abstract Vector3 getCommanderOffset();
    }
}

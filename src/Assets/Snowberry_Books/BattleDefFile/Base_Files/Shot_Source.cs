using UnityEngine;

public class Shot_Source : MonoBehaviour
{
    //muzzle point of a rifle
    [SerializeField]
    private GameObject shot;
    
    //create a new bullet and shot it in a given direction
    public void shoot(Transform target, float maxRange, Rifleman shooter)
    {
        GameObject g = Instantiate(shot);
        // Must not be zero; a target at the muzzle gives LookRotation a zero direction.
        Vector3 direction = target.position - transform.position;
        // Musket_Shot reads this rotation in its Start, which runs after the setters below.
        g.transform.SetPositionAndRotation(transform.position, Quaternion.LookRotation(direction, Vector3.up));
        g.GetComponent<Musket_Shot>().setMaxRange(maxRange);
        g.GetComponent<Musket_Shot>().setShooter(shooter);
    }
}

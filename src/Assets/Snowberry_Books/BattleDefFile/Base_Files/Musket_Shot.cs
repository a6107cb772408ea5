/*
 * Moves a bullet that Shot_Source fires for a Rifleman, and finds what it hits. Start gives the
 * Rigidbody a forward speed with random spread. Each FixedUpdate casts a ray over the stretch
 * travelled since the last step, so nothing in that stretch is missed. The nearest hit on a
 * soldier or terrain layer plays an impact sound and either kills a RedCoat or leaves a hit
 * marker. It then reports the hit to the shooter and removes the bullet. Without such a hit, the
 * travelled length grows until it reaches the range given to setMaxRange.
 */
using UnityEngine;

public class Musket_Shot : MonoBehaviour
{
    //speed of bullet
    private const float bulletSpeed = 1000;

    [SerializeField]
    private GameObject hitIndicator;
    
    [SerializeField]
    private GameObject impactSoundPrefab;

    private Vector3 oldPos;

    private float maxRange = Mathf.Infinity;

    private Rifleman shooter;

    // Start is called before the first frame update
    void Start()
    {
        // The x and y spread are each drawn within plus or minus aim_fail. Against the forward
        // speed of 1000, that is at most 50/1000 off axis, about 2.9 degrees per axis, before the
        // muzzle's rotation is applied.
        GetComponent<Rigidbody>().velocity = gameObject.transform.rotation * new Vector3(Random.Range(-aim_fail, aim_fail), Random.Range(-aim_fail, aim_fail), bulletSpeed);
        oldPos = transform.position;    
    }

    //finds closest hit among hits
    //and only considers relevant layers
    private RaycastHit findClosest(RaycastHit[] hits)
    {
        // An empty hit with infinite distance marks "nothing relevant found"; FixedUpdate tests
        // for exactly that infinity.
        RaycastHit result = new RaycastHit();
        result.distance = Mathf.Infinity;
        foreach(RaycastHit hit in hits)
        {
            if (hit.distance < result.distance)
            {
                // Closer hits on other layers are skipped, so the bullet passes through them.
                if (hit.collider.gameObject.layer == LayerMask.NameToLayer("FootSoldier") || hit.collider.gameObject.layer == LayerMask.NameToLayer("Terrain"))
                {
                    result = hit;
                }
            }
        }
        return result;
    }

    private float length = 0;

    private const float aim_fail = 50f;

    // Update is called once per frame
    void FixedUpdate()
    {
        Vector3 v = gameObject.transform.position - oldPos;
        RaycastHit[] hits = Physics.RaycastAll(oldPos, v.normalized, v.magnitude);
        if (hits.Length != 0)
        {
            RaycastHit hit = findClosest(hits);
            if (float.IsInfinity(hit.distance))
            {
                //no hit on a relevant layer
                if(length>= maxRange)
                {
                    Destroy(gameObject);
                }
            }
            else
            {
                RedCoat r= hit.collider.gameObject.GetComponent<RedCoat>();
                Instantiate(impactSoundPrefab, hit.point, Quaternion.identity);
                if (r != null)
                {
                    r.die();
                }
                else
                {
                    Instantiate(hitIndicator, hit.point, Quaternion.identity);
                }
                

                if(shooter != null)
                {
                    shooter.notifyHit(hit.collider.gameObject);
                }
                Debug.DrawRay(oldPos, hit.point - oldPos, Color.red, 10);
                Destroy(gameObject);
            }
        }
        else if (length >= maxRange)
        {
            Destroy(gameObject);
        }
        Debug.DrawRay(oldPos, transform.position - oldPos, Color.green, 10);
        // Length is added after the range checks, so the bullet is removed one step after its
        // total path first reaches maxRange.
        length += Vector3.Distance(oldPos, transform.position);
        oldPos = transform.position;
    }

    public void setMaxRange(float val)
    {
        maxRange = val;
    }

    public void setShooter(Rifleman shooter)
    {
        this.shooter = shooter;
    }
}

/*
 * Drives a company as a simple state machine. Whenever the current action is idle, Update calls
 * decideNextAction, which picks the nearest living enemy squad and chooses an action, and then
 * starts the matching coroutine. Each coroutine sends timed orders to the Company component on the
 * same object and either waits fixed delays or polls the target's morale and position. When it
 * finishes, it sets the action back to idle, so the next Update chooses again. Formation and
 * bayonet state are tracked locally, so later actions know whether a re-form or fixing step is
 * needed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Company))]
public class CompanyAI : MonoBehaviour {
    public List<string> log = new List<string>();

    /// <summary>
    /// Filled once in Start; setBestTarget also removes squads from it once their morale has
    /// dropped to zero.
    /// </summary>
    [SerializeField] private List<Squad> enemies;
    [SerializeField] private List<Squad> allies;
    /// <summary>
    /// Chosen anew at every decision; the running coroutine reads it throughout and expects it to
    /// be non-null.
    /// </summary>
    [SerializeField] private Squad targetedEnemy;

    /// <summary>
    /// Local record of the formation, kept in step with the orders sent; turnFormation flips
    /// between the plain and rotated form of line or column.
    /// </summary>
    private Formation currentFormation = Formation.line;
    private Company company;
    /// <summary>
    /// Set true when fix finishes; nothing in this class clears it, so later charge decisions skip
    /// straight to charge.
    /// </summary>
    private bool bayonetsFixed;

    /// <summary>
    /// Idle is the only value at which Update makes a new decision; any other value means a
    /// coroutine is running and will reset it.
    /// </summary>
    public CompanyAction currentAction;

    private Dictionary<string, float> actionWaitTime = new Dictionary<string, float>();

    public enum CompanyAction {
        idle,
        reload,
        advance,
        fallback,
        fire,
        rotate,
        fix,
        charge
    }

    private enum Formation {
        column,
        column_rotated,
        line,
        line_rotated
    }

    private void Update() {
        if (currentAction == CompanyAction.idle) {
            decideNextAction();
            switch (currentAction) {
                case CompanyAction.reload:
                    StartCoroutine(reload());
                    break;
                case CompanyAction.advance:
                    StartCoroutine(advance());
                    break;
                case CompanyAction.fallback:
                    StartCoroutine(fallback());
                    break;
                case CompanyAction.fire:
                    StartCoroutine(fire());
                    break;
                case CompanyAction.rotate:
                    StartCoroutine(rotate());
                    break;
                case CompanyAction.fix:
                    StartCoroutine(fix());
                    break;
                case CompanyAction.charge:
                    StartCoroutine(charge());
                    break;
            }
        }
    }

    /// <summary>
    /// Orders the charge and polls every 3 seconds until the target's morale reaches zero, then
    /// halts and waits 5 seconds before becoming idle again.
    /// </summary>
    private IEnumerator charge() {
        StartCoroutine(company.charge());
        while (targetedEnemy.morale > 0) {
            yield return new WaitForSeconds(3);
        }
        StartCoroutine(company.halt());
        yield return new WaitForSeconds(5);
        currentAction = CompanyAction.idle;
    }

    /// <summary>
    /// Gives the fix order, then the bayonets order 4 seconds later, and marks bayonets as fixed
    /// only after a further 10 seconds, so no charge can be chosen during those 14 seconds.
    /// </summary>
    private IEnumerator fix() {
        StartCoroutine(company.action(RedCoat.Soldier_Action.fix));
        yield return new WaitForSeconds(4);
        StartCoroutine(company.action(RedCoat.Soldier_Action.bayonets));
        yield return new WaitForSeconds(10);
        bayonetsFixed = true;
        currentAction = CompanyAction.idle;
    }

    /// <summary>
    /// Only mirrors a turn order in the local formation record; it sends nothing to the company
    /// itself.
    /// </summary>
    private void turnFormation() {
        switch (currentFormation) {
            case Formation.column:
                currentFormation = Formation.column_rotated;
                break;
            case Formation.column_rotated:
                currentFormation = Formation.column;
                break;
            case Formation.line:
                currentFormation = Formation.line_rotated;
                break;
            case Formation.line_rotated:
                currentFormation = Formation.line;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Angles are measured on the ground plane after flattening Y. direct is the angle between
    /// facing and target; a sideAngle above 90 means the target lies to the right. Above 45 degrees
    /// the company turns once toward that side, and above 135 it turns a second time, waiting 3
    /// seconds each. It then wheels until it is within 10 degrees or the target breaks. Example: a
    /// target straight behind gives direct 180, so two turns are ordered.
    /// </summary>
    private IEnumerator rotate() {
        float direct = Vector3.Angle(Util.setYValueOfVector(transform.rotation * Vector3.forward, 0), Util.setYValueOfVector(targetedEnemy.transform.position - transform.position, 0));
        float sideAngle = Vector3.Angle(Util.setYValueOfVector(transform.rotation * Vector3.left, 0), Util.setYValueOfVector(targetedEnemy.transform.position - transform.position, 0));
        if (direct > 45) {
            if (sideAngle > 90) {
                turnFormation();
                StartCoroutine(company.turnFormation(FormationConstraints.Eyes.right));
                yield return new WaitForSeconds(3);
                if (direct > 135) {
                    turnFormation();
                    StartCoroutine(company.turnFormation(FormationConstraints.Eyes.right));
                    yield return new WaitForSeconds(3);
                }
            } else {
                turnFormation();
                StartCoroutine(company.turnFormation(FormationConstraints.Eyes.left));
                yield return new WaitForSeconds(3);
                if (direct > 135) {
                    turnFormation();
                    StartCoroutine(company.turnFormation(FormationConstraints.Eyes.left));
                    yield return new WaitForSeconds(3);
                }
            }
        }

        direct = Vector3.Angle(Util.setYValueOfVector(transform.rotation * Vector3.forward, 0), Util.setYValueOfVector(targetedEnemy.transform.position - transform.position, 0));
        sideAngle = Vector3.Angle(Util.setYValueOfVector(transform.rotation * Vector3.left, 0), Util.setYValueOfVector(targetedEnemy.transform.position - transform.position, 0));
        // wheel gets true when the target is on the left, meaning sideAngle is under 90.
        StartCoroutine(company.wheel(sideAngle < 90));
        // Checked every frame; only direct is refreshed inside the loop.
        while (targetedEnemy.morale > 0 && direct > 10) {
            yield return new WaitForEndOfFrame();
            direct = Vector3.Angle(Util.setYValueOfVector(transform.rotation * Vector3.forward, 0), Util.setYValueOfVector(targetedEnemy.transform.position - transform.position, 0));
        }
        StartCoroutine(company.halt());
        yield return new WaitForSeconds(2);
        currentAction = CompanyAction.idle;
    }

    /// <summary>
    /// Re-forms into line first when needed (6 seconds), then runs make ready, present, shoot and
    /// shoulder arms with fixed pauses, 14 seconds for the volley itself.
    /// </summary>
    private IEnumerator fire() {
        if (currentFormation != Formation.line) {
            StartCoroutine(company.formLine());
            currentFormation = Formation.line;
            yield return new WaitForSeconds(6);
        }
        StartCoroutine(company.action(RedCoat.Soldier_Action.make_ready));
        yield return new WaitForSeconds(4);
        StartCoroutine(company.action(RedCoat.Soldier_Action.present));
        yield return new WaitForSeconds(4);
        company.shoot();
        yield return new WaitForSeconds(3);
        StartCoroutine(company.action(RedCoat.Soldier_Action.shoulder_arms));
        yield return new WaitForSeconds(3);
        currentAction = CompanyAction.idle;
    }

    /// <summary>
    /// Retreats for 12 seconds and re-forms, then becomes idle after 2 more seconds; it reads no
    /// target, so it completes even if the target breaks.
    /// </summary>
    private IEnumerator fallback() {
        StartCoroutine(company.fallback());
        yield return new WaitForSeconds(12);
        StartCoroutine(company.formUp());
        yield return new WaitForSeconds(2);
        currentAction = CompanyAction.idle;
    }

    /// <summary>
    /// Forms column first when needed, steps off, then marches until a stop condition holds.
    /// </summary>
    private IEnumerator advance() {
        if (currentFormation != Formation.column) {
            StartCoroutine(company.formColumn());
            currentFormation = Formation.column;
            yield return new WaitForSeconds(6);
        }

        StartCoroutine(company.forward());
        yield return new WaitForSeconds(2);

        StartCoroutine(company.march());
        // Random.Range with int arguments excludes the upper bound, so this is 100 to 149; it is
        // squared to match the squared distance, so 120 becomes 14400.
        float distanceToAdvance = Random.Range(100, 150);
        distanceToAdvance *= distanceToAdvance;

        // Keeps marching, checked every 3 seconds, while the target has morale, lies farther than
        // the stop distance on the ground plane and stays within 80 degrees of the facing
        // direction.
        while (targetedEnemy.morale > 0 && (targetedEnemy.transform.position.x - transform.position.x) * (targetedEnemy.transform.position.x - transform.position.x) +
                                        (targetedEnemy.transform.position.z - transform.position.z) * (targetedEnemy.transform.position.z - transform.position.z) > distanceToAdvance &&
                Vector3.Angle(transform.rotation * Vector3.forward, targetedEnemy.transform.position - transform.position) < 80) {
            yield return new WaitForSeconds(3);
        }

        StartCoroutine(company.halt());
        yield return new WaitForSeconds(3);
        currentAction = CompanyAction.idle;
    }

    /// <summary>
    /// Orders a reload and polls every 2 seconds until at least 90% of soldiers have loaded guns,
    /// for example 36 of 40.
    /// </summary>
    private IEnumerator reload() {
        StartCoroutine(company.action(RedCoat.Soldier_Action.reload));
        while (company.getNumberOfSoldiersWithLoadedGuns() < 0.9f * company.soldierCount) {
            yield return new WaitForSeconds(2);
        }

        currentAction = CompanyAction.idle;
    }


    /// <summary>
    /// Caches the Company and fetches the enemy and non-enemy squad lists for this faction.
    /// </summary>
    private void Start() {
        company = gameObject.GetComponent<Company>();

        enemies = BattleControl.getAllEnemySquads(company.getFaction());
        allies = BattleControl.getAllNonEnemySquads(company.getFaction());
    }

    /// <summary>
    /// Rules are ordered and the first match wins. Under 50 it falls back from an enemy with higher
    /// morale, otherwise fixes bayonets or charges. Off by more than 30 degrees it rotates. Beyond
    /// 150 it advances. With over 30% of guns loaded it fires. Otherwise it charges if its own
    /// morale beats the enemy's by a random margin, or reloads.
    /// </summary>
    private void decideNextAction() {
        setBestTarget();

        // No living enemy is left, so the company stays idle and Update tries again next frame.
        if (targetedEnemy == null) {
            currentAction = CompanyAction.idle;
            return;
        }

        // Squared horizontal distance, compared against squared thresholds so no square root is
        // needed.
        float distance = (targetedEnemy.transform.position.x - transform.position.x) * (targetedEnemy.transform.position.x - transform.position.x) +
                         (targetedEnemy.transform.position.z - transform.position.z) * (targetedEnemy.transform.position.z - transform.position.z);
        if (distance < 50 * 50) {
            if (targetedEnemy.morale > company.morale) {
                currentAction = CompanyAction.fallback;
            } else {
                if (bayonetsFixed)
                    currentAction = CompanyAction.charge;
                else
                    currentAction = CompanyAction.fix;
            }
        } else if (Vector3.Angle(transform.rotation * Vector3.forward, targetedEnemy.transform.position - transform.position) > 30) {
            currentAction = CompanyAction.rotate;
        } else if (distance > 150 * 150) {
            currentAction = CompanyAction.advance;
        } else if (company.getNumberOfSoldiersWithLoadedGuns() > company.soldierCount * 0.3f) {
            currentAction = CompanyAction.fire;
        } else {
            // The margin is 10 to 19; with own morale 80 and a roll of 15, a charge happens only
            // if the enemy is below 65.
            if (targetedEnemy.morale < company.morale - Random.Range(10, 20)) {
                if (bayonetsFixed)
                    currentAction = CompanyAction.charge;
                else
                    currentAction = CompanyAction.fix;
            } else {
                currentAction = CompanyAction.reload;
            }
        }
    }

    /// <summary>
    /// Picks the nearest enemy with morale above zero by 3D distance and removes broken enemies
    /// from the list for good; i-- keeps the index on the element that shifts into the removed
    /// slot.
    /// </summary>
    private void setBestTarget() {
        targetedEnemy = null;
        float minDist = float.MaxValue;
        for (int i = 0; i < enemies.Count; i++) {
            if (enemies[i].morale <= 0) {
                enemies.RemoveAt(i--);
            } else if (Vector3.Distance(enemies[i].transform.position, company.transform.position) < minDist) {
                minDist = Vector3.Distance(enemies[i].transform.position, company.transform.position);
                targetedEnemy = enemies[i];
            }
        }
    }
}

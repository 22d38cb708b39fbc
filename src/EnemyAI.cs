using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Advanced Enemy AI System with state machine, alert levels, and tactical behaviors.
/// Requires: NavMeshAgent, CapsuleCollider, EnemyHealth
/// </summary>
[RequireComponent(typeof(NavMeshAgent))]
[RequireComponent(typeof(EnemyHealth))]
[RequireComponent(typeof(CapsuleCollider))]
public class EnemyAI : MonoBehaviour
{
    [Header("Boss Settings")]
    [SerializeField] private bool isBoss = false;
    
    [Header("References")]
    [SerializeField] private Transform player;
    [SerializeField] private Animator animator;
    [SerializeField] private Transform[] patrolPoints;
    [SerializeField] private LayerMask obstacleMask;

    [Header("Intelligence Settings")]
    [SerializeField] private float memoryDuration = 5f; // How long enemy remembers player location
    [SerializeField] private float investigateTime = 3f; // Time spent investigating
    [SerializeField] private float alertDecayTime = 10f; // Time before enemy calms down
    [SerializeField] private bool canCallForHelp = true;
    [SerializeField] private float helpCallRadius = 20f;

    [Header("Detection Settings")]
    [SerializeField] private float detectionRange = 10f;
    [SerializeField] private float attackRange = 2f;
    [SerializeField] private float closeRange = 4f; // Close combat range
    [SerializeField] private float losePlayerRange = 15f;
    [SerializeField] private float fieldOfView = 120f;
    [SerializeField] private float hearingRange = 8f;

    [Header("Movement Settings")]
    [SerializeField] private float patrolSpeed = 2f;
    [SerializeField] private float chaseSpeed = 4f;
    [SerializeField] private float alertSpeed = 3f; // Speed when alerted but not chasing
    [SerializeField] private float patrolWaitTime = 2f;
    [SerializeField] private float rotationSpeed = 5f;
    
    [Header("Patrol Variety")]
    [SerializeField] private bool randomizePatrolSpeed = true;
    [SerializeField] private float minPatrolSpeed = 1.5f;
    [SerializeField] private float maxPatrolSpeed = 3f;
    [SerializeField] private float minPatrolWait = 1f;
    [SerializeField] private float maxPatrolWait = 4f;

    [Header("Random Wander Settings")]
    [SerializeField] private bool useRandomWander = true;
    [SerializeField] private float wanderRadius = 15f; // Simple radius from spawn position
    [SerializeField] private float minWanderDistance = 5f; // Minimum distance before picking new point
    [SerializeField] private float maxWanderDistance = 15f;

    [Header("Tactical Combat")]
    [SerializeField] private bool useTacticalCombat = true;
    [SerializeField] private float flankDistance = 5f; // How far to flank around player
    [SerializeField] private float retreatHealthPercent = 0.3f; // Retreat when below this health
    [SerializeField] private float minAttackDistance = 1.5f;
    [SerializeField] private float maxAttackDistance = 2.5f;
    
    [Header("Combat Settings")]
    [SerializeField] private float attackCooldown = 1.5f;
    [SerializeField] private int attackDamage = 10;
    [SerializeField] private float attackAnimationLength = 1f;
    
    [Header("Idle Break Animations (Funny Behaviors)")]
    [SerializeField] private float minIdleBreakTime = 5f; // Minimum time before funny behavior
    [SerializeField] private float maxIdleBreakTime = 12f; // Maximum time
    [SerializeField] private float idleBreakChance = 0.7f; // 70% chance to do something funny
    [SerializeField] private float idleBreakDuration = 2f; // How long the funny behavior lasts

    [Header("Activation Condition")]
    [SerializeField] private bool requireThirdMask = true; // Enemies frozen until 3 masks collected

    private NavMeshAgent agent;
    private EnemyHealth health;
    private EnemyState currentState = EnemyState.Idle;
    private EnemyAlertLevel alertLevel = EnemyAlertLevel.Calm;
    private bool isDead;
    private CapsuleCollider bodyCollider; // Physical body for player collision
    private MaskCollectionManager maskManager;

    // Intelligence
    private Vector3 lastKnownPlayerPosition;
    private float timeSinceLastSawPlayer = 0f;
    private bool hasSeenPlayerBefore = false;
    private float alertTimer = 0f;
    private float investigateTimer = 0f;

    // Patrol
    private int currentPatrolIndex = 0;
    private float patrolTimer = 0f;
    private Vector3 spawnPosition;

    // Combat
    private float currentAnimSpeed = 0f;
    private float currentPatrolSpeed; // Current patrol speed (randomized)
    private float currentWaitTime; // Current wait time at patrol points (randomized)
    private float attackTimer;
    private bool isAttacking = false;
    private int consecutiveHits = 0;
    private float lastDamageTime = 0f;
    private bool isFlankingLeft = true;
    private float flankTimer = 0f;

    // Idle break
    private float idleBreakTimer;
    private bool isDoingIdleBreak;
    private float idleBreakEndTime;
    
    // Animation state tracking (for walking sound)
    private bool wasWalking = false;

    // Animation hashes
    private int animIDSpeed;
    private int animIDAttack;
    private int animIDAttackIndex;
    private int animIDDeath;
    private int animIDHit;
    private int animIDYawn;

    private void Awake()
    {
        agent = GetComponent<NavMeshAgent>();
        health = GetComponent<EnemyHealth>();
        bodyCollider = GetComponent<CapsuleCollider>();

        // Configure body collider for physical collision
        if (bodyCollider != null)
        {
            bodyCollider.isTrigger = false; // Must be false for physics collision!
            bodyCollider.center = new Vector3(0f, 1f, 0f); // Center at capsule center
            bodyCollider.radius = 0.3f; // Set radius BEFORE height for proper calculation
            bodyCollider.height = 2f; // Approximately human height
            
            Debug.Log($"{gameObject.name}: Collider configured - isTrigger={bodyCollider.isTrigger}, Radius={bodyCollider.radius}");
        }
        else
        {
            Debug.LogError($"{gameObject.name}: CapsuleCollider missing! Add CapsuleCollider component.");
        }

        if (animator == null)
        {
            animator = GetComponentInChildren<Animator>();
        }

        if (player == null)
        {
            GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
            if (playerObj != null)
            {
                player = playerObj.transform;
            }
        }

        // Configure NavMeshAgent for smooth movement with obstacle avoidance
        agent.updateRotation = false; // We'll handle this manually
        agent.updateUpAxis = true;
        
        // Set NavMeshAgent radius LARGER than collider (0.3f) for obstacle detection
        // This makes agent detect obstacles before collider bumps them
        agent.radius = 0.5f; // Agent detects obstacles within 0.5m
        agent.obstacleAvoidanceType = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
        agent.avoidancePriority = 50; // Enemies avoid each other
        
        // Animation hashes
        animIDSpeed = Animator.StringToHash("Speed");
        animIDAttack = Animator.StringToHash("Attack");
        animIDAttackIndex = Animator.StringToHash("AttackIndex");
        animIDDeath = Animator.StringToHash("Death");
        animIDHit = Animator.StringToHash("Hit");
        animIDYawn = Animator.StringToHash("Yawn");
    }

    private void Start()
    {
        spawnPosition = transform.position;
        
        // Find mask manager
        maskManager = FindObjectOfType<MaskCollectionManager>();
        // A missing manager leaves the freeze check in Update always false, so the enemy runs its
        // normal AI even though this warning says it will be frozen.
        if (requireThirdMask && maskManager == null)
        {
            Debug.LogWarning($"{gameObject.name}: MaskCollectionManager not found! Enemy will be frozen.");
        }
        
        // Randomize patrol behavior
        RandomizePatrolBehavior();
        
        // Initialize idle break timer
        ResetIdleBreakTimer();
        
        // Ensure agent is on NavMesh
        if (!agent.isOnNavMesh)
        {
            Debug.LogWarning($"{gameObject.name}: Not on NavMesh! Bake NavMesh in scene or adjust enemy position.");
        }
        
        ChangeState(EnemyState.Idle);
    }

    private void Update()
    {
        if (isDead || currentState == EnemyState.Dead)
        {
            return;
        }
        
        // Check if enemy should be frozen (no third mask)
        if (requireThirdMask && maskManager != null && maskManager.GetCollectedCount() < 3)
        {
            // Enemy is frozen - no movement
            agent.isStopped = true;
            agent.velocity = Vector3.zero;
            if (currentState != EnemyState.Idle)
            {
                ChangeState(EnemyState.Idle);
            }
            UpdateAnimations();
            return;
        }

        // Update timers
        UpdateAlertLevel();
        
        // This only counts while the player is out of sight. Chase and Attack reset it to zero on
        // every frame the player is visible, so OnPlayerLost sees the time since the last
        // sighting.
        if (hasSeenPlayerBefore && !CanSeePlayer())
        {
            timeSinceLastSawPlayer += Time.deltaTime;
        }

        UpdateState();
        HandleIdleBreak();
        UpdateRotation();
        UpdateAnimations();
    }

    private void UpdateRotation()
    {
        // Only rotate if moving (not attacking)
        if (currentState != EnemyState.Attack && agent.velocity.magnitude > 0.1f)
        {
            Vector3 direction = agent.velocity.normalized;
            direction.y = 0;
            
            if (direction != Vector3.zero)
            {
                Quaternion targetRotation = Quaternion.LookRotation(direction);
                transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * rotationSpeed);
            }
        }
    }

    private void UpdateState()
    {
        switch (currentState)
        {
            case EnemyState.Idle:
                HandleIdleState();
                break;

            case EnemyState.Patrol:
                HandlePatrolState();
                break;

            case EnemyState.Investigate:
                HandleInvestigateState();
                break;

            case EnemyState.Alert:
                HandleAlertState();
                break;

            case EnemyState.Chase:
                HandleChaseState();
                break;

            case EnemyState.Flank:
                HandleFlankState();
                break;

            case EnemyState.Attack:
                HandleAttackState();
                break;

            case EnemyState.Retreat:
                HandleRetreatState();
                break;
        }
    }

    private void HandleIdleState()
    {
        // Check for player
        if (CanSeePlayer())
        {
            ChangeState(EnemyState.Chase);
        }
        else
        {
            ChangeState(EnemyState.Patrol);
        }
    }

    private void HandlePatrolState()
    {
        if (CanSeePlayer())
        {
            OnPlayerSpotted();
            return;
        }

        // Use random wander or patrol points
        if (useRandomWander || patrolPoints == null || patrolPoints.Length == 0)
        {
            HandleRandomWander();
        }
        else
        {
            HandlePatrolPoints();
        }
    }

    private void HandleRandomWander()
    {
        // A new wander point is only chosen when there is no path or less than 1 m remains, and
        // only once the body has nearly stopped, so the wait time counts from standing still.
        if (!agent.hasPath || agent.remainingDistance <= 1f)
        {
            if (agent.velocity.magnitude < 0.1f)
            {
                patrolTimer += Time.deltaTime;
                if (patrolTimer >= currentWaitTime) // Use randomized wait time
                {
                    // Re-randomize before next wander
                    RandomizePatrolBehavior();
                    
                    // Get new random point within spawn area
                    Vector3 randomPoint = GetRandomWanderPoint();
                    
                    // Only set destination if point is far enough from current position
                    float distanceToPoint = Vector3.Distance(transform.position, randomPoint);
                    // If the sampled point is too close, the timer still resets, so the enemy
                    // waits a whole new randomized wait time before trying again.
                    if (distanceToPoint > minWanderDistance)
                    {
                        agent.SetDestination(randomPoint);
                        agent.speed = currentPatrolSpeed; // Use randomized speed
                        agent.isStopped = false;
                    }
                    
                    patrolTimer = 0f;
                }
            }
        }
    }

    private void HandlePatrolPoints()
    {
        // Move to current patrol point
        Transform targetPoint = patrolPoints[currentPatrolIndex];
        // The destination is set again every frame. Each entry in patrolPoints must be non-null,
        // because this index is used without a check.
        agent.SetDestination(targetPoint.position);

        // Check if reached
        if (!agent.pathPending && agent.remainingDistance <= agent.stoppingDistance)
        {
            patrolTimer += Time.deltaTime;
            // This uses the fixed patrolWaitTime, not the randomized currentWaitTime that
            // wandering uses.
            if (patrolTimer >= patrolWaitTime)
            {
                patrolTimer = 0f;
                // The index wraps, so points are visited in a loop. Example: with 3 points, index
                // 2 goes to 0.
                currentPatrolIndex = (currentPatrolIndex + 1) % patrolPoints.Length;
            }
        }
    }

    private Vector3 GetRandomWanderPoint()
    {
        // Try multiple times to find valid point
        for (int attempt = 0; attempt < 10; attempt++)
        {
            // Normalizing the unit-circle sample gives a pure direction, so the distance is
            // uniform between minWanderDistance and wanderRadius. With the defaults that is 5 to
            // 15 m from spawn. insideUnitCircle can return the zero vector, which normalizes to
            // zero and gives the spawn point itself.
            Vector2 randomCircle = Random.insideUnitCircle.normalized * Random.Range(minWanderDistance, wanderRadius);
            Vector3 randomPoint = spawnPosition + new Vector3(randomCircle.x, 0f, randomCircle.y);

            if (NavMesh.SamplePosition(randomPoint, out NavMeshHit hit, 3f, NavMesh.AllAreas))
            {
                float distFromCurrent = Vector3.Distance(transform.position, hit.position);
                
                // Ensure point is at least minWanderDistance away and within wanderRadius
                if (distFromCurrent >= minWanderDistance && distFromCurrent <= wanderRadius)
                {
                    return hit.position;
                }
            }
        }
        
        // Fallback: pick opposite direction from current position, but within spawn area
        Vector3 dirFromSpawn = (transform.position - spawnPosition).normalized;
        // Example: 8 m east of spawn with wanderRadius 15 gives a point 7.5 m west of spawn.
        Vector3 fallbackPoint = spawnPosition - dirFromSpawn * wanderRadius * 0.5f; // Go back towards spawn
        if (NavMesh.SamplePosition(fallbackPoint, out NavMeshHit fallbackHit, wanderRadius, NavMesh.AllAreas))
        {
            return fallbackHit.position;
        }
        
        return spawnPosition; // Ultimate fallback: return to spawn
    }

    private void HandleChaseState()
    {
        if (player == null)
        {
            ChangeState(EnemyState.Patrol);
            return;
        }

        // Check if should retreat
        if (ShouldRetreat())
        {
            ChangeState(EnemyState.Retreat);
            return;
        }

        // Check if lost player
        if (!CanSeePlayer())
        {
            OnPlayerLost();
            return;
        }

        // Update target
        lastKnownPlayerPosition = player.position;
        timeSinceLastSawPlayer = 0f;

        float distance = Vector3.Distance(transform.position, player.position);
        
        // Check if close enough to attack
        if (distance <= attackRange)
        {
            ChangeState(EnemyState.Attack);
        }
        else if (distance <= closeRange)
        {
            // Close to player - move slower for better control
            agent.speed = patrolSpeed; // Slower, more controlled movement
            agent.SetDestination(player.position);
            FaceTarget(player.position);
        }
        else
        {
            // Far from player - chase at full speed
            agent.speed = chaseSpeed;
            agent.SetDestination(player.position);
            FaceTarget(player.position);
        }
    }

    private void HandleAttackState()
    {
        if (player == null)
        {
            ChangeState(EnemyState.Patrol);
            return;
        }

        // Check if should retreat
        if (ShouldRetreat())
        {
            ChangeState(EnemyState.Retreat);
            return;
        }

        // Check if player escaped
        if (!CanSeePlayer())
        {
            OnPlayerLost();
            return;
        }

        // Check if player moved out of range
        float distance = Vector3.Distance(transform.position, player.position);
        // With attackRange 2 the enemy keeps attacking up to 3 m. This keeps it from flipping
        // between Chase and Attack right at the edge of the range.
        if (distance > attackRange * 1.5f) // Give some hysteresis
        {
            Debug.Log($"{gameObject.name}: Player out of range, switching to Chase");
            ChangeState(EnemyState.Chase);
            return;
        }

        // Stop moving and face player
        agent.ResetPath();
        FaceTarget(player.position);

        // Handle attack timing
        attackTimer -= Time.deltaTime;

        // Perform attack
        if (!isAttacking && attackTimer <= 0f)
        {
            PerformAttack();
        }
    }

    private void PerformAttack()
    {
        isAttacking = true;
        attackTimer = attackCooldown;

        // Randomly select attack animation (0 or 1)
        int attackIndex = Random.Range(0, 2);

        if (animator != null)
        {
            animator.SetFloat(animIDAttackIndex, attackIndex);
            animator.SetTrigger(animIDAttack);
            Debug.Log($"{gameObject.name}: Attacking with punch {attackIndex}!");
        }
        else
        {
            Debug.LogWarning($"{gameObject.name}: No animator found for attack!");
        }

        // Deal damage if still in range after 50% of animation
        Invoke("DealDamage", attackAnimationLength * 0.5f);
        Invoke("ResetAttack", attackAnimationLength);
    }

    private void DealDamage()
    {
        if (player == null)
        {
            Debug.LogWarning($"{gameObject.name}: Player reference is null!");
            return;
        }

        // Check if still in range
        float distance = Vector3.Distance(transform.position, player.position);
        Debug.Log($"{gameObject.name}: Distance to player: {distance:F2}m, Attack Range: {attackRange}m");
        
        // Range is measured again at impact time, so a player who steps back during the wind-up
        // takes no damage.
        if (distance <= attackRange)
        {
            PlayerHealth playerHealth = player.GetComponent<PlayerHealth>();
            if (playerHealth != null)
            {
                playerHealth.TakeDamage(attackDamage);
                Debug.Log($"{gameObject.name}: Dealt {attackDamage} damage to player!");
            }
            else
            {
                Debug.LogWarning($"{gameObject.name}: Player has no PlayerHealth component!");
            }
        }
        else
        {
            Debug.Log($"{gameObject.name}: Player moved out of attack range!");
        }
    }

    private void ResetAttack()
    {
        isAttacking = false;
    }

    private void HandleInvestigateState()
    {
        investigateTimer += Time.deltaTime;

        // Look around while investigating
        if (agent.remainingDistance <= agent.stoppingDistance)
        {
            // Rotate slowly to scan area
            float rotationAmount = 2f; // Higher value = faster rotation
            // Example: 2 times 50 gives 100 degrees per second of scanning while the enemy stands
            // still.
            transform.Rotate(0, rotationAmount * 50f * Time.deltaTime, 0); // 100 degrees per second
        }

        if (CanSeePlayer())
        {
            OnPlayerSpotted();
        }
        else if (investigateTimer >= investigateTime)
        {
            Debug.Log($"{gameObject.name}: Investigation complete, returning to patrol");
            SetAlertLevel(EnemyAlertLevel.Calm);
            ChangeState(EnemyState.Patrol);
        }
    }

    private void HandleAlertState()
    {
        // Move cautiously towards last known position
        agent.speed = alertSpeed;
        
        // Without a past sighting no destination is set, and the arrival check below runs on
        // whatever path the agent already has.
        if (hasSeenPlayerBefore)
        {
            agent.SetDestination(lastKnownPlayerPosition);
        }

        if (CanSeePlayer())
        {
            OnPlayerSpotted();
        }
        else if (agent.remainingDistance <= agent.stoppingDistance + 1f)
        {
            Debug.Log($"{gameObject.name}: Reached alert position, investigating...");
            investigateTimer = 0f;
            ChangeState(EnemyState.Investigate);
        }
    }

    private void HandleFlankState()
    {
        if (player == null)
        {
            ChangeState(EnemyState.Patrol);
            return;
        }
        
        // Check if should retreat
        if (ShouldRetreat())
        {
            ChangeState(EnemyState.Retreat);
            return;
        }
        
        if (!CanSeePlayer())
        {
            OnPlayerLost();
            return;
        }
        
        // Check if close enough to attack directly
        if (Vector3.Distance(transform.position, player.position) <= attackRange)
        {
            ChangeState(EnemyState.Attack);
            return;
        }

        // Calculate flank position
        flankTimer += Time.deltaTime;
        // The flank target stays about 5.4 m from the player, so after 2 seconds on one side the
        // enemy closes in by chasing, and its next flank takes the other side. flankTimer is never
        // reset on entering this state, so the first flank can end early.
        if (flankTimer >= 2f) // Switch flank direction and close in every 2 seconds
        {
            isFlankingLeft = !isFlankingLeft;
            flankTimer = 0f;
            ChangeState(EnemyState.Chase);
            return;
        }

        // Calculate position to the side of player
        Vector3 directionToPlayer = (player.position - transform.position).normalized;
        // The side comes from the enemy's own right, not the player's, so the target point swings
        // as the enemy turns.
        Vector3 flankDirection = isFlankingLeft ? -transform.right : transform.right;
        
        // Position slightly off to the side
        Vector3 flankPosition = player.position + (flankDirection * flankDistance) - directionToPlayer * 2f;
        
        agent.speed = chaseSpeed;
        agent.SetDestination(flankPosition);
        FaceTarget(player.position);
    }

    private void HandleRetreatState()
    {
        if (player == null)
        {
            ChangeState(EnemyState.Patrol);
            return;
        }
        
        // Check if recovered
        if (health != null && health.GetHealthPercentage() > retreatHealthPercent + 0.2f)
        {
            Debug.Log($"{gameObject.name}: Recovered! Returning to combat");
            ChangeState(EnemyState.Chase);
            return;
        }
        
        // Calculate retreat position (away from player)
        Vector3 retreatDirection = (transform.position - player.position).normalized;
        // The target is 10 m straight away from the player and is recomputed each frame, so it
        // slides along with the enemy. No NavMesh sampling is done on it.
        Vector3 retreatPosition = transform.position + retreatDirection * 10f;
        
        // Example: a chaseSpeed of 4 gives 4.8 while fleeing.
        agent.speed = chaseSpeed * 1.2f; // Retreat faster than chase
        agent.SetDestination(retreatPosition);
        
        // Call for help while retreating
        if (canCallForHelp)
        {
            CallForHelp();
        }
    }

    private void UpdateAlertLevel()
    {
        if (alertLevel == EnemyAlertLevel.Calm)
            return;

        alertTimer += Time.deltaTime;

        // Decay alert level over time
        if (alertTimer >= alertDecayTime)
        {
            if (alertLevel == EnemyAlertLevel.Alerted)
            {
                SetAlertLevel(EnemyAlertLevel.Suspicious);
                alertTimer = 0f;
            }
            else if (alertLevel == EnemyAlertLevel.Suspicious)
            {
                SetAlertLevel(EnemyAlertLevel.Calm);
                alertTimer = 0f;
            }
        }
    }

    private void SetAlertLevel(EnemyAlertLevel newLevel)
    {
        if (alertLevel != newLevel)
        {
            alertLevel = newLevel;
            Debug.Log($"{gameObject.name}: Alert level changed to {alertLevel}");
        }
    }

    private void OnPlayerSpotted()
    {
        hasSeenPlayerBefore = true;
        lastKnownPlayerPosition = player.position;
        timeSinceLastSawPlayer = 0f;
        SetAlertLevel(EnemyAlertLevel.Combat);

        Debug.Log($"<color=red>{gameObject.name}: PLAYER SPOTTED!</color>");

        // Decide combat approach
        if (useTacticalCombat && UnityEngine.Random.value > 0.5f)
        {
            // 50% chance to flank first
            ChangeState(EnemyState.Flank);
        }
        else
        {
            ChangeState(EnemyState.Chase);
        }

        // Call for help
        if (canCallForHelp)
        {
            CallForHelp();
        }
    }

    private void OnPlayerLost()
    {
        Debug.Log($"{gameObject.name}: Lost sight of player");

        // Chase calls this on the first frame sight is lost, when timeSinceLastSawPlayer is
        // usually near zero. In that case the enemy heads for the last known position, and the
        // Patrol branch only runs when the counter has already built up.
        if (timeSinceLastSawPlayer < memoryDuration)
        {
            // Remember player's last known location
            SetAlertLevel(EnemyAlertLevel.Alerted);
            ChangeState(EnemyState.Alert);
        }
        else
        {
            // Forget and go back to patrol
            SetAlertLevel(EnemyAlertLevel.Suspicious);
            ChangeState(EnemyState.Patrol);
        }
    }

    private bool ShouldRetreat()
    {
        if (!useTacticalCombat || health == null)
            return false;

        return health.GetHealthPercentage() <= retreatHealthPercent;
    }

    /// <summary>
    /// This is called every frame while retreating, so nearby Calm or Suspicious allies are pushed
    /// back into Investigate on each frame with the caller's last known player position.
    /// </summary>
    private void CallForHelp()
    {
        Collider[] nearbyEnemies = Physics.OverlapSphere(transform.position, helpCallRadius);
        
        foreach (Collider col in nearbyEnemies)
        {
            EnemyAI otherEnemy = col.GetComponent<EnemyAI>();
            if (otherEnemy != null && otherEnemy != this && !otherEnemy.isDead)
            {
                otherEnemy.OnAllyCalledForHelp(lastKnownPlayerPosition);
            }
        }
    }

    public void OnAllyCalledForHelp(Vector3 threatPosition)
    {
        // Allies already Alerted or in Combat ignore the call, so one call cannot pull an engaged
        // enemy off its current target.
        if (alertLevel == EnemyAlertLevel.Calm || alertLevel == EnemyAlertLevel.Suspicious)
        {
            Debug.Log($"{gameObject.name}: Heard ally's call for help!");
            lastKnownPlayerPosition = threatPosition;
            // This is set so that HandleAlertState will path to threatPosition if this enemy later
            // enters Alert.
            hasSeenPlayerBefore = true;
            SetAlertLevel(EnemyAlertLevel.Suspicious);
            investigateTimer = 0f;
            // Investigate sets no path of its own, so the ally is sent to the threat here.
            agent.isStopped = false;
            agent.SetDestination(threatPosition);
            ChangeState(EnemyState.Investigate);
        }
    }

    /// <summary>
    /// The player must pass four checks in order: not invisible, within detectionRange, inside half
    /// of fieldOfView on either side of forward, and no obstacleMask hit along the line. With
    /// fieldOfView at 120, the player must be within 60 degrees of forward.
    /// </summary>
    private bool CanSeePlayer()
    {
        if (player == null)
            return false;

        // Check if player has invisibility mask active
        if (InvisibleMaskAbility.IsPlayerInvisible())
            return false; // Can't see invisible player

        // Distance check
        float distance = Vector3.Distance(transform.position, player.position);
        if (distance > detectionRange)
            return false;

        // Field of view check
        Vector3 directionToPlayer = (player.position - transform.position).normalized;
        float angle = Vector3.Angle(transform.forward, directionToPlayer);
        // The angle is measured in 3D, so a player far above or below the enemy can fall outside
        // the cone even when straight ahead.
        if (angle > fieldOfView * 0.5f)
            return false;

        // Line of sight check
        if (Physics.Raycast(transform.position + Vector3.up, directionToPlayer, distance, obstacleMask))
            return false;

        return true;
    }

    private void FaceTarget(Vector3 targetPosition)
    {
        Vector3 directionToTarget = (targetPosition - transform.position).normalized;
        directionToTarget.y = 0;

        if (directionToTarget != Vector3.zero)
        {
            Quaternion targetRotation = Quaternion.LookRotation(directionToTarget);
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * rotationSpeed);
        }
    }

    private void ChangeState(EnemyState newState)
    {
        // Re-entering the same state is ignored, so enter and exit work never repeats for a state
        // that is already active.
        if (currentState == newState)
            return;

        OnStateExit(currentState);
        currentState = newState;
        OnStateEnter(newState);
    }

    /// <summary>
    /// Investigate and Flank have no entry setup. They keep the previous state's isStopped and
    /// stoppingDistance, and each sets its own speed every frame. Alert and Retreat only start the
    /// agent again, since Attack, which they can follow, leaves it stopped.
    /// </summary>
    private void OnStateEnter(EnemyState state)
    {
        switch (state)
        {
            case EnemyState.Idle:
                agent.isStopped = true;
                agent.stoppingDistance = 0f;
                break;

            case EnemyState.Patrol:
                agent.isStopped = false;
                agent.speed = currentPatrolSpeed; // Use randomized speed
                agent.stoppingDistance = 1f;
                break;

            case EnemyState.Chase:
                agent.isStopped = false;
                agent.speed = chaseSpeed;
                agent.stoppingDistance = 0.5f;
                break;

            case EnemyState.Attack:
                agent.isStopped = true;
                agent.stoppingDistance = 0f;
                break;

            case EnemyState.Alert:
            case EnemyState.Retreat:
                agent.isStopped = false;
                break;

            case EnemyState.Dead:
                agent.isStopped = true;
                agent.stoppingDistance = 0f;
                if (animator != null)
                {
                    animator.SetTrigger(animIDDeath);
                }
                // Die also schedules a 3 second destroy. Since Die sets isDead before changing
                // state, both calls run on death.
                Destroy(gameObject, 3f);
                break;
        }
    }

    private void OnStateExit(EnemyState state)
    {
        // Cleanup when leaving state
        if (state == EnemyState.Idle || state == EnemyState.Patrol)
        {
            // Stop any idle break animations
            if (isDoingIdleBreak)
            {
                isDoingIdleBreak = false;
                agent.isStopped = false;
            }
        }
    }

    private void HandleIdleBreak()
    {
        // Only during Idle or Patrol states
        if (currentState != EnemyState.Idle && currentState != EnemyState.Patrol)
        {
            if (isDoingIdleBreak)
            {
                isDoingIdleBreak = false;
                if (currentState == EnemyState.Patrol)
                {
                    agent.isStopped = false;
                }
            }
            return;
        }

        // If currently doing funny behavior
        if (isDoingIdleBreak)
        {
            if (Time.time >= idleBreakEndTime)
            {
                isDoingIdleBreak = false;
                if (currentState == EnemyState.Patrol)
                {
                    agent.isStopped = false;
                }
                ResetIdleBreakTimer();
            }
            return;
        }

        // Only count idle time if actually standing still (not moving to destination)
        float velocityMagnitude = agent.velocity.magnitude;
        
        // For Patrol state - allow idle break even if has path (just not moving)
        if (currentState == EnemyState.Patrol)
        {
            // In patrol, only break if not moving
            if (velocityMagnitude > 0.3f)
            {
                return; // Still moving, don't count idle
            }
        }
        else if (currentState == EnemyState.Idle)
        {
            if (velocityMagnitude > 0.3f)
            {
                return; // Still moving, don't count idle
            }
        }

        // Count down idle break timer
        idleBreakTimer -= Time.deltaTime;
        
        if (idleBreakTimer <= 0f)
        {
            // Roll chance to do funny behavior
            if (UnityEngine.Random.value <= idleBreakChance)
            {
                PerformRandomIdleBreak();
            }
            else
            {
                ResetIdleBreakTimer();
            }
        }
    }

    private void PerformRandomIdleBreak()
    {
        // Without an animator no break is started and idleBreakTimer is not reset, so this is
        // tried again every frame.
        if (animator == null)
            return;

        // Stop walking
        agent.isStopped = true;
        // isStopped alone keeps the path. Clearing it means the agent picks a fresh wander point
        // after the break ends.
        agent.ResetPath(); // Clear path to ensure full stop
        isDoingIdleBreak = true;
        idleBreakEndTime = Time.time + idleBreakDuration;

        // Play Yawn animation
        animator.SetTrigger(animIDYawn);
        
        Debug.Log($"{gameObject.name}: Playing Yawn animation");
    }

    private void RandomizePatrolBehavior()
    {
        if (randomizePatrolSpeed)
        {
            // Randomize speed within range
            currentPatrolSpeed = UnityEngine.Random.Range(minPatrolSpeed, maxPatrolSpeed);
            
            // Randomize wait time
            currentWaitTime = UnityEngine.Random.Range(minPatrolWait, maxPatrolWait);
        }
        else
        {
            currentPatrolSpeed = patrolSpeed;
            currentWaitTime = patrolWaitTime;
        }
    }

    private void ResetIdleBreakTimer()
    {
        // Random time before next potential funny behavior
        idleBreakTimer = UnityEngine.Random.Range(minIdleBreakTime, maxIdleBreakTime);
    }

    private void UpdateAnimations()
    {
        if (animator == null)
            return;

        float targetSpeed = 0f;
        
        // Calculate target speed from current state
        switch (currentState)
        {
            case EnemyState.Idle:
                targetSpeed = 0f; // Idle state
                break;

            case EnemyState.Patrol:
                if (agent.velocity.magnitude > 0.1f)
                {
                    // Speed is scaled against the base patrolSpeed and clamped. Example: a
                    // randomized 3 over 2 gives 1.5, which clamps to 1.3, so the blend value is
                    // 0.65. Anything at or under 1.4 gives 0.35.
                    float normalizedSpeed = agent.speed / patrolSpeed;
                    targetSpeed = 0.5f * Mathf.Clamp(normalizedSpeed, 0.7f, 1.3f);
                }
                else
                {
                    targetSpeed = 0f; // Idle state
                }
                break;

            case EnemyState.Chase:
            case EnemyState.Flank:
            case EnemyState.Retreat:
            case EnemyState.Alert:
            case EnemyState.Investigate:
                if (agent.velocity.magnitude > 0.1f)
                {
                    // Close-range chasing sets speed to patrolSpeed, which plays the walk blend,
                    // while chaseSpeed above patrolSpeed plus 0.5 plays the run. The other moving
                    // states blend the same way by their agent speed.
                    if (agent.speed <= patrolSpeed + 0.5f)
                    {
                        targetSpeed = 0.5f; // Walk
                    }
                    else
                    {
                        targetSpeed = 1f; // Run
                    }
                }
                else
                {
                    targetSpeed = 0f; // Idle state
                }
                break;

            case EnemyState.Attack:
                targetSpeed = 0f; // Idle during attack (attack uses separate trigger)
                break;

            case EnemyState.Dead:
                targetSpeed = 0f; // Idle during death (death uses separate trigger)
                break;
        }

        // Smoothly transition animation speed
        float speedChangeRate = 5f;
        // The blend moves toward its target by about 5 times deltaTime each frame, roughly 8% at
        // 60 fps, so changes ease in over a fraction of a second.
        currentAnimSpeed = Mathf.Lerp(currentAnimSpeed, targetSpeed, Time.deltaTime * speedChangeRate);
        
        animator.SetFloat(animIDSpeed, currentAnimSpeed);
        
        // Handle walking sound - play when enemy is moving/patrolling (only at Nightmare difficulty)
        bool isMoving = currentAnimSpeed >= 0.3f && currentAnimSpeed <= 0.7f && currentState != EnemyState.Dead;
        bool isNightmareMode = MaskManager.Instance != null && MaskManager.Instance.CurrentMask >= DifficultyMask.Nightmare;
        
        // The sound starts only on the false to true edge and only in Nightmare mode. Stopping
        // does not check the mode, so a sound already playing still stops.
        if (isMoving && !wasWalking && isNightmareMode)
        {
            // Enemy just started moving/patrolling (Nightmare mode only)
            AudioManager.Instance?.PlayEnemyWalkingSound();
        }
        else if (!isMoving && wasWalking)
        {
            // Enemy stopped moving - stop walking sound
            AudioManager.Instance?.StopEnemyWalkingSound();
        }
        
        wasWalking = isMoving;
    }

    /// <summary>
    /// Called by EnemyHealth when enemy takes damage
    /// </summary>
    public void OnTakeDamage()
    {
        if (animator != null && currentState != EnemyState.Dead)
        {
            animator.SetTrigger(animIDHit);
        }
    }
    
    /// <summary>
    /// Called by EnemyHealth when enemy dies
    /// </summary>
    public void OnDeath()
    {
        Die();
    }

    public void Die()
    {
        // This guard makes repeat calls from OnDeath or elsewhere do nothing, so the kill is
        // reported to VictoryScreen once.
        if (isDead)
            return;

        isDead = true;
        Debug.Log($"{gameObject.name} is dying!");

        // A blow still winding up lands no more, and Update no longer stops the walking sound.
        CancelInvoke("DealDamage");
        if (wasWalking)
        {
            AudioManager.Instance?.StopEnemyWalkingSound();
        }
        
        // Track enemy kill for victory screen
        VictoryScreen.OnEnemyKilled(isBoss);
        
        // The state changes before the agent is disabled because OnStateEnter for Dead still sets
        // isStopped on the agent.
        ChangeState(EnemyState.Dead);
        
        // Stop all movement
        agent.isStopped = true;
        agent.enabled = false;
        
        // Play death animation
        if (animator != null)
        {
            // The death trigger fires from OnStateEnter as well, so it is set twice here.
            animator.SetBool("IsDead", true);
            animator.SetTrigger(animIDDeath);
        }
        
        // Disable collider to prevent further interactions
        if (bodyCollider != null)
        {
            bodyCollider.enabled = false;
            Debug.Log($"{gameObject.name}: Collider disabled on death");
        }
        
        // Destroy after delay to allow animation to play
        Destroy(gameObject, 3f);
    }
    
    // Physical collision handling
    private void OnCollisionEnter(Collision collision)
    {
        if (isDead || currentState == EnemyState.Dead) return;
        
        // If NavMeshAgent is enabled and on NavMesh, stop it to prevent force application
        if (agent != null && agent.enabled && agent.isOnNavMesh)
        {
            // Stop movement to prevent NavMeshAgent from continuing to move
            agent.isStopped = true;
            Debug.Log($"{gameObject.name} collided with {collision.gameObject.name} - stopping movement");
        }
    }
    
    private void OnCollisionStay(Collision collision)
    {
        if (isDead || currentState == EnemyState.Dead) return;
        
        // Since Enter sets isStopped, this path update only runs if something cleared isStopped
        // during the contact.
        if (agent != null && agent.enabled && agent.isOnNavMesh && !agent.isStopped)
        {
            // Only while chasing the player
            if (currentState == EnemyState.Chase && player != null)
            {
                // Recalculate path - NavMeshAgent should find around obstacle
                agent.SetDestination(player.position);
            }
        }
    }
    
    private void OnCollisionExit(Collision collision)
    {
        if (isDead || currentState == EnemyState.Dead) return;
        
        // Resume movement when collision ends
        if (agent != null && agent.enabled && agent.isOnNavMesh)
        {
            // This clears isStopped in any state, including Attack or Idle where OnStateEnter had
            // stopped the agent. That is why Attack resets its path every frame.
            agent.isStopped = false;
            Debug.Log($"{gameObject.name} exited collision with {collision.gameObject.name} - resuming movement");
        }
    }

    private void OnDrawGizmosSelected()
    {
        // Draw detection range
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, detectionRange);

        // Draw attack range
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, attackRange);
        
        // Draw field of view (without direction indicator)
        Vector3 leftBoundary = Quaternion.AngleAxis(fieldOfView * 0.5f, transform.up) * transform.forward * detectionRange;
        Vector3 rightBoundary = Quaternion.AngleAxis(-fieldOfView * 0.5f, transform.up) * transform.forward * detectionRange;
        Gizmos.color = Color.blue;
        Gizmos.DrawLine(transform.position, transform.position + leftBoundary);
        Gizmos.DrawLine(transform.position, transform.position + rightBoundary);

        // Draw patrol points
        if (patrolPoints != null && patrolPoints.Length > 0)
        {
            Gizmos.color = Color.green;
            for (int i = 0; i < patrolPoints.Length; i++)
            {
                if (patrolPoints[i] != null)
                {
                    Gizmos.DrawWireSphere(patrolPoints[i].position, 0.5f);
                    int nextIndex = (i + 1) % patrolPoints.Length;
                    if (patrolPoints[nextIndex] != null)
                    {
                        Gizmos.DrawLine(patrolPoints[i].position, patrolPoints[nextIndex].position);
                    }
                }
            }
        }
    }
}

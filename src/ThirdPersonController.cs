using UnityEngine;

/// <summary>
/// ThirdPersonController
/// </summary>
[RequireComponent(typeof(CharacterController))]
public class ThirdPersonController : MonoBehaviour
{
    [Header("Movement Settings")]
    [SerializeField] float walkSpeed = 3.0f;
    [SerializeField] float sprintSpeed = 6.0f;
    [SerializeField] float rotationSmoothTime = 0.08f; // Faster rotation for premium feel
    [SerializeField] float mouseSensitivity = 1f;
    [SerializeField] float speedChangeRate = 10f;
    [SerializeField] float turnSmoothSpeed = 8f; // Smooth turning

    [Header("Smooth Movement")]
    [SerializeField] float accelerationTime = 0.08f; // Ultra smooth
    [SerializeField] float decelerationTime = 0.08f;
    [SerializeField] float animationSmoothTime = 0.05f;
    [SerializeField] float inputSmoothing = 0.02f;
    [SerializeField] float inputDeadzone = 0.05f;
    [SerializeField] bool useSnapTransitions = true;

    [Header("Jump Settings")]
    [SerializeField] float jumpHeight = 1.5f;
    [SerializeField] float gravity = -15f;

    [Header("Ground Check")]
    [SerializeField] LayerMask groundLayers;
    [SerializeField] float groundedOffset = -0.14f;
    [SerializeField] float groundedRadius = 0.28f;

    [Header("Collision Detection")]
    [SerializeField] LayerMask obstacleLayer;
    [SerializeField] float collisionCheckDistance = 0.5f;
    [SerializeField] float collisionRadius = 0.3f;

    [Header("Combat Settings")]
    [SerializeField] float attackCooldown = 0.1f; // Ultra responsive
    [SerializeField] float attackDuration = 0.25f; // MUCH faster
    [SerializeField] float attackRange = 2.5f;
    [SerializeField] int punchDamage = 2;
    [SerializeField] int kickDamage = 3;
    [SerializeField] LayerMask enemyLayer;
    [SerializeField] float attackAnimationSpeed = 1.5f; // Animation speed multiplier
    [SerializeField] float attackLungeDistance = 1.2f; // Forward lunge during attack
    [SerializeField] float attackLungeSpeed = 8f; // Lunge speed
    [SerializeField] float autoTargetRange = 5f; // Auto-target nearby enemies
    [SerializeField] float autoTargetRotationSpeed = 15f; // How fast player rotates to target

    [Header("Combo System")]
    [SerializeField] int maxComboCount = 5; // Max 5 attacks
    [SerializeField] float comboWindow = 1.5f; // Time window to continue combo
    [SerializeField] float comboDamageMultiplier = 1.2f; // Increase damage per combo

    CharacterController controller;
    public Animator animator;
    Transform mainCamera;

    Vector2 moveInput;
    bool jumpInput;
    bool sprintInput;

    float verticalVelocity;
    float rotationVelocity;

    bool isGrounded = false;
    bool isBlocked = false;

    float actualSpeed;
    float currentMovementSpeed;
    float movementVelocity;
    float currentAnimSpeed;
    float animationVelocity;

    Vector2 currentInput; // Smoothed input
    Vector2 inputVelocity;

    // Combat state
    bool isAttacking = false;
    float attackTimer = 0f;
    float attackStateTimer = 0f;
    int comboCounter = 0; // Track combo count
    float comboTimer = 0f; // Combo window timer
    bool canQueueNextAttack = false;
    float attackLungeProgress = 0f;
    Vector3 attackLungeDirection = Vector3.zero;
    Transform currentTarget = null; // Auto-locked enemy
    int currentAttackDamage = 0; // Store combo damage
    // Each attack's damage, in order, for its own delayed hit detection
    System.Collections.Generic.Queue<int> pendingHitDamage = new System.Collections.Generic.Queue<int>();

    // Animation parameter IDs for performance
    int animIDSpeed;
    int animIDGrounded;
    int animIDJump;
    int animIDFreeFall;
    int animIDAttack;
    int animIDAttackIndex;

    // Audio state
    bool wasRunning = false;

    void Awake()
    {
        controller = GetComponent<CharacterController>();
        animator = GetComponentInChildren<Animator>();
        // Needs a camera tagged MainCamera at Awake, or this throws.
        mainCamera = Camera.main.transform;

        // Cache animation parameter IDs
        animIDSpeed = Animator.StringToHash("Speed");
        animIDGrounded = Animator.StringToHash("IsGrounded");
        animIDJump = Animator.StringToHash("Jump");
        animIDFreeFall = Animator.StringToHash("FreeFall");
        animIDAttack = Animator.StringToHash("Attack");
        animIDAttackIndex = Animator.StringToHash("AttackIndex");

        // Set animation speed if animator has the parameter
        if (animator != null)
        {
            // This uses a string lookup, unlike the cached hashes used elsewhere.
            animator.SetFloat("AttackSpeed", attackAnimationSpeed);
        }
    }

    void Start()
    {
        // Push character to ground
        controller.Move(Vector3.down * 0.2f);
        
        // CRITICAL: Ensure attack state is clear
        isAttacking = false;
        attackStateTimer = 0f;
    }

    void Update()
    {
        // Safety check: Clear attack state if it's been stuck too long
        if (isAttacking && attackStateTimer <= -0.2f)
        {
            Debug.LogWarning("⚠ Attack lock recovered");
            isAttacking = false;
            canQueueNextAttack = false;
        }
        
        UpdateAttackTimers();
        GroundedCheck();
        JumpAndGravity();
        Move();
        UpdateAnimations();
        HandleAttackInput();
    }

    void UpdateAttackTimers()
    {
        // Update attack cooldown
        if (attackTimer > 0)
        {
            attackTimer -= Time.deltaTime;
        }

        // Update combo timer
        if (comboTimer > 0)
        {
            comboTimer -= Time.deltaTime;
            if (comboTimer <= 0)
            {
                comboCounter = 0;
            }
        }

        // Update attack state
        if (attackStateTimer > 0)
        {
            attackStateTimer -= Time.deltaTime;

            // Allow queuing next attack in the second half of animation
            if (attackStateTimer <= attackDuration * 0.4f)
            {
                canQueueNextAttack = true;
            }

            if (attackStateTimer <= 0)
            {
                isAttacking = false;
                canQueueNextAttack = false;
            }
        }
    }

    void HandleAttackInput()
    {
        // Combo buffering: Allow queued attack or new attack when conditions met
        bool hasComboQueued = isAttacking && canQueueNextAttack && comboCounter < maxComboCount;
        // A fresh attack needs the player grounded and standing still; a chained one does not.
        bool canNewAttack = !isAttacking && attackTimer <= 0 && isGrounded && moveInput.magnitude < 0.1f && currentMovementSpeed < 0.1f;

        // Once comboCounter reaches the maximum, all attacks are blocked until comboTimer runs out
        // and resets it.
        if (!((canNewAttack || hasComboQueued) && comboCounter < maxComboCount))
            return;

        // Left mouse button - Punch (attack 0)
        if (Input.GetMouseButtonDown(0))
        {
            PerformAttack(0, punchDamage);
        }
        // Right mouse button - Kick (attack 1)
        else if (Input.GetMouseButtonDown(1))
        {
            PerformAttack(1, kickDamage);
        }
    }

    void PerformAttack(int attackIndex, int baseDamage)
    {
        // Auto-target nearest enemy
        currentTarget = FindNearestEnemy();

        // ROTATE PLAYER TO FACE TARGET ENEMY - HARD LOCK ON
        if (currentTarget != null)
        {
            // Directly face the enemy (instant rotation for snappy combat)
            Vector3 directionToEnemy = (currentTarget.position - transform.position).normalized;
            // y is zeroed after normalizing, so the vector can be shorter than 1. LookRotation
            // accepts that, and a zero vector is skipped.
            directionToEnemy.y = 0;
            
            if (directionToEnemy != Vector3.zero)
            {
                // INSTANT rotation - snap to enemy
                Quaternion instantRotation = Quaternion.LookRotation(directionToEnemy);
                transform.rotation = instantRotation;
                Debug.Log("Player rotated to face " + currentTarget.name);
            }
        }
        else
        {
            Debug.LogWarning("No enemy target found! Make sure enemies have 'Enemy' tag or are on correct layer.");
        }

        // Increase combo counter
        comboCounter++;
        comboTimer = comboWindow; // Reset combo window

        // Calculate damage with combo multiplier
        float damageMultiplier = 1f + ((comboCounter - 1) * (comboDamageMultiplier - 1f));
        int finalDamage = Mathf.RoundToInt(baseDamage * damageMultiplier);

        // Start attack
        isAttacking = true;
        attackTimer = attackCooldown;
        attackStateTimer = attackDuration;
        canQueueNextAttack = false;
        attackLungeProgress = 0f;
        attackLungeDirection = transform.forward; // Attack in direction player is facing

        // Trigger animation using AttackIndex parameter
        animator.SetInteger(animIDAttackIndex, attackIndex);
        animator.SetTrigger(animIDAttack);

        // Detect hits after a short delay (when arm/leg extends) - ULTRA TIMED
        Invoke(nameof(DetectHit), 0.2f); // Punch/kick extends much earlier

        // Store final damage for hit detection
        currentAttackDamage = finalDamage;
        pendingHitDamage.Enqueue(finalDamage);

        if (comboCounter > 1)
        {
            Debug.Log($"COMBO x{comboCounter}! Damage: {finalDamage}");
        }
    }

    Transform FindNearestEnemy()
    {
        Collider[] nearbyEnemies;

        // A mask of 0 (Nothing) switches to finding enemies by tag. FindGameObjectsWithTag throws
        // if the Enemy tag is not defined.
        if (enemyLayer == 0)
        {
            // If no layer specified, look for objects with "Enemy" tag
            GameObject[] taggedEnemies = GameObject.FindGameObjectsWithTag("Enemy");
            System.Collections.Generic.List<Collider> enemyColliders = new System.Collections.Generic.List<Collider>();

            foreach (GameObject enemy in taggedEnemies)
            {
                float dist = Vector3.Distance(transform.position, enemy.transform.position);
                if (dist <= autoTargetRange)
                {
                    Collider col = enemy.GetComponent<Collider>();
                    if (col != null)
                    {
                        enemyColliders.Add(col);
                    }
                }
            }
            nearbyEnemies = enemyColliders.ToArray();
            Debug.Log($"Found {nearbyEnemies.Length} enemies by tag within {autoTargetRange}m");
        }
        else
        {
            // Use specified layer
            nearbyEnemies = Physics.OverlapSphere(transform.position, autoTargetRange, enemyLayer);
            Debug.Log($"Found {nearbyEnemies.Length} enemies by layer within {autoTargetRange}m");
        }

        // Find closest enemy
        Transform closestEnemy = null;
        float closestDistance = float.MaxValue;

        foreach (Collider enemyCollider in nearbyEnemies)
        {
            // Distance is measured to the collider's transform, not to the enemy root. The first
            // closest one wins ties.
            float distance = Vector3.Distance(transform.position, enemyCollider.transform.position);
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestEnemy = enemyCollider.transform;
            }
        }

        if (closestEnemy != null)
        {
            Debug.Log($"Locked onto enemy: {closestEnemy.name} at distance {closestDistance:F2}m");
        }
        else
        {
            Debug.Log($"No enemy found to target");
        }

        return closestEnemy;
    }

    void DetectHit()
    {
        // A chained attack may have stored its damage already; this hit deals its own attack's.
        currentAttackDamage = pendingHitDamage.Dequeue();

        // Keep this origin in step with OnDrawGizmosSelected so the gizmo shows the real hit
        // sphere.
        Vector3 attackOrigin = transform.position + Vector3.up * 1.0f + transform.forward * 0.5f;

        Debug.Log($"=== ATTACK HIT DETECTION ===");
        Debug.Log($"Attack Origin: {attackOrigin}, Range: {attackRange}, Damage: {currentAttackDamage}");

        // Detect enemies in front of player at attack range
        Collider[] hitEnemies;

        if (enemyLayer == 0)
        {
            // If no layer specified, look for all colliders in range, then filter by tag
            Collider[] allColliders = Physics.OverlapSphere(attackOrigin, attackRange);
            System.Collections.Generic.List<Collider> taggedEnemies = new System.Collections.Generic.List<Collider>();

            foreach (Collider col in allColliders)
            {
                if (col.CompareTag("Enemy"))
                {
                    taggedEnemies.Add(col);
                }
            }
            hitEnemies = taggedEnemies.ToArray();
            Debug.Log($"Found {hitEnemies.Length} enemies by TAG in attack range");
        }
        else
        {
            // Use enemyLayer to find enemies
            hitEnemies = Physics.OverlapSphere(attackOrigin, attackRange, enemyLayer);
            Debug.Log($"Found {hitEnemies.Length} enemies by LAYER in attack range");
        }

        if (hitEnemies.Length == 0)
        {
            Debug.LogWarning("No enemies hit! Make sure: 1) Enemies have 'Enemy' tag OR correct layer, 2) Enemy is within attack range, 3) You have War Mask equipped");
        }

        // An enemy with several colliders in range takes the damage once.
        var damagedEnemies = new System.Collections.Generic.HashSet<EnemyHealth>();
        foreach (Collider enemy in hitEnemies)
        {
            Debug.Log($"Hit collider: {enemy.name} on GameObject: {enemy.gameObject.name}");

            // Try multiple ways to find EnemyHealth
            EnemyHealth health = enemy.GetComponent<EnemyHealth>();
            if (health == null)
            {
                health = enemy.GetComponentInParent<EnemyHealth>();
            }
            if (health == null)
            {
                health = enemy.GetComponentInChildren<EnemyHealth>();
            }

            if (health != null && !damagedEnemies.Add(health))
            {
                continue;
            }

            if (health != null)
            {
                Debug.Log($"<color=green>Calling TakeDamage({currentAttackDamage}) on {enemy.gameObject.name}</color>");
                health.TakeDamage(currentAttackDamage);
            }
            else
            {
                Debug.LogError($"EnemyHealth component NOT FOUND on {enemy.gameObject.name}! Add EnemyHealth script to enemy.");
            }
        }
    }

    void GroundedCheck()
    {
        // A negative groundedOffset moves the sphere up, since it is multiplied by Vector3.down.
        // The default -0.14 puts it 0.14 above the pivot.
        Vector3 spherePosition = transform.position + Vector3.down * groundedOffset;
        bool wasGrounded = isGrounded;
        isGrounded = Physics.CheckSphere(spherePosition, groundedRadius, groundLayers);

        // Update animator
        animator.SetBool(animIDGrounded, isGrounded);

        // Reset free fall when landing
        if (isGrounded && !wasGrounded)
        {
            animator.SetBool(animIDFreeFall, false);
        }
    }

    void Move()
    {
        // Don't move while attacking - allow only small lunge push
        if (isAttacking)
        {
            // AUTO-TARGET: Face the locked enemy while attacking
            if (currentTarget != null)
            {
                Vector3 directionToEnemy = (currentTarget.position - transform.position).normalized;
                directionToEnemy.y = 0;

                if (directionToEnemy != Vector3.zero)
                {
                    Quaternion targetRotation = Quaternion.LookRotation(directionToEnemy);
                    // Smoothly rotate towards enemy
                    transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * autoTargetRotationSpeed);
                }
            }

            // Forward lunge during attack for stronger feel
            if (attackLungeProgress < 0.7f) // Lunge for first 70% of attackLungeDistance
            {
                float lungeDistance = Time.deltaTime * attackLungeSpeed;
                attackLungeProgress += lungeDistance / attackLungeDistance;

                Vector3 lungeMovement = attackLungeDirection * lungeDistance;
                controller.Move(lungeMovement);
            }

            // Gravity and a jump still move the player while attacking.
            controller.Move(Vector3.up * verticalVelocity * Time.deltaTime);

            // Reset input while attacking
            currentInput = Vector2.zero;
            currentMovementSpeed = 0f;
            actualSpeed = 0f;
            return;
        }

        // SMOOTH INPUT PROCESSING
        // Smooth the input value to prevent snappy transitions
        currentInput = Vector2.SmoothDamp(currentInput, moveInput, ref inputVelocity, inputSmoothing);

        // Input magnitude after smoothing
        float inputMagnitude = currentInput.magnitude;

        // Target speed based on sprint input and movement
        float targetSpeed = sprintInput ? sprintSpeed : walkSpeed;

        // If there's no movement input, target speed is zero
        if (inputMagnitude < inputDeadzone)
        {
            targetSpeed = 0f;
        }

        // SMOOTH DIRECTION CALCULATION
        Vector3 inputDirection = new Vector3(currentInput.x, 0f, currentInput.y).normalized;

        // SMOOTH ROTATION
        if (inputDirection.magnitude >= 0.1f)
        {
            // The stick angle is relative to the camera's yaw, so forward means away from the
            // camera.
            float targetAngle = Mathf.Atan2(inputDirection.x, inputDirection.z) * Mathf.Rad2Deg + mainCamera.eulerAngles.y;

            // Super smooth rotation with configurable speed
            float rotationSmoothTimeModified = rotationSmoothTime / (mouseSensitivity * turnSmoothSpeed);
            float angle = Mathf.SmoothDampAngle(transform.eulerAngles.y, targetAngle, ref rotationVelocity, rotationSmoothTimeModified);

            transform.rotation = Quaternion.Slerp(
                transform.rotation,
                Quaternion.Euler(0f, angle, 0f),
                Time.deltaTime * turnSmoothSpeed
            );
        }

        // Get forward direction
        Vector3 targetDirection = Quaternion.Euler(0f, transform.eulerAngles.y, 0f) * Vector3.forward;

        // SMOOTH SPEED TRANSITION WITH ACCELERATION/DECELERATION
        float accelRate = targetSpeed > currentMovementSpeed ? accelerationTime : decelerationTime;

        // Progressive speed control - faster speeds reach target faster
        float speedToTarget = Mathf.Clamp01(currentMovementSpeed / sprintSpeed);
        // The smooth time shrinks toward 70% as speed nears sprint speed.
        accelRate *= Mathf.Lerp(1.0f, 0.7f, speedToTarget); // Accelerate faster at high speeds

        // Smoothly change current movement speed
        currentMovementSpeed = Mathf.SmoothDamp(currentMovementSpeed, targetSpeed, ref movementVelocity, accelRate);

        // Apply smooth movement
        Vector3 movement = (targetDirection * currentMovementSpeed * Time.deltaTime) +
                          (Vector3.up * verticalVelocity * Time.deltaTime);

        controller.Move(movement);

        actualSpeed = currentMovementSpeed;
    }


    void JumpAndGravity()
    {
        if (isGrounded)
        {
            // Reset vertical velocity when grounded
            if (verticalVelocity < 0)
            {
                // A small steady downward push keeps the controller touching slopes and steps
                // while grounded.
                verticalVelocity = -2f;
                animator.SetBool(animIDFreeFall, false);
            }

            // Jump - ONLY if grounded (prevents double jump)
            if (jumpInput)
            {
                Debug.Log($"🚀 JUMP!");
                animator.SetBool(animIDGrounded, false);  // IMMEDIATELY set to false so animator transitions to jump
                animator.SetBool(animIDFreeFall, false);
                animator.SetTrigger(animIDJump);
                // The jump speed comes from v² = 2gh. Height 1.5 and gravity -15 give √45 ≈ 6.7.
                verticalVelocity = Mathf.Sqrt(jumpHeight * -2f * gravity);
                // The jump flag is cleared here, so the input side has to set it again for the
                // next jump.
                jumpInput = false; // Reset input immediately to prevent double jump
            }
        }
        else
        {
            // Not grounded - trigger free fall animation
            if (verticalVelocity < 0)
            {
                animator.SetBool(animIDFreeFall, true);
            }
        }

        // Apply gravity
        verticalVelocity += gravity * Time.deltaTime;
    }

    void UpdateAnimations()
    {
        // Don't update locomotion animations while attacking - let attack animation finish
        if (isAttacking)
        {
            // Set speed to 0 during attack to prevent running animation override
            currentAnimSpeed = 0f;
            animator.SetFloat(animIDSpeed, 0f);
            return;
        }

        // ULTRA SMOOTH ANIMATION CONTROL
        float targetAnimSpeed = 0f;

        // MANUAL STATE MACHINE: Only 3 discrete animation states
        // State 0: Idle - Speed 0
        // State 1: Walking - Speed 0.5  
        // State 2: Running - Speed 1.0
        
        // Use RAW input for instant response (no smoothing delay)
        float rawInputMagnitude = moveInput.magnitude;
        // The animation uses raw input so the animation state changes at once, while movement uses
        // the smoothed input.
        if (rawInputMagnitude < inputDeadzone)
        {
            rawInputMagnitude = 0f;
        }

        // Determine animation state based on RAW input and sprint
        if (isBlocked || rawInputMagnitude == 0f)
        {
            targetAnimSpeed = 0f; // IDLE - Blocked or no input
        }
        else if (sprintInput)
        {
            targetAnimSpeed = 1.0f; // RUNNING - Hold Shift
        }
        else
        {
            targetAnimSpeed = 0.5f; // WALKING - Just move with WASD
        }

        // ULTRA-SMOOTH TRANSITION: Snap to exact targets with smooth interpolation
        if (useSnapTransitions)
        {
            // Snap threshold - if close enough, jump to exact value
            float snapThreshold = 0.05f;
            if (Mathf.Abs(currentAnimSpeed - targetAnimSpeed) > snapThreshold)
            {
                // Smooth transition to target
                currentAnimSpeed = Mathf.Lerp(currentAnimSpeed, targetAnimSpeed, Time.deltaTime / 0.1f);
            }
            else
            {
                // Snap to exact target
                currentAnimSpeed = targetAnimSpeed;
            }
            
            // Force exact values for clean state transitions
            if (Mathf.Abs(currentAnimSpeed - 0f) < 0.01f) currentAnimSpeed = 0f;
            else if (Mathf.Abs(currentAnimSpeed - 0.5f) < 0.01f) currentAnimSpeed = 0.5f;
            else if (Mathf.Abs(currentAnimSpeed - 1f) < 0.01f) currentAnimSpeed = 1f;
        }
        else
        {
            // Standard smooth transition
            currentAnimSpeed = Mathf.SmoothDamp(currentAnimSpeed, targetAnimSpeed, ref animationVelocity, animationSmoothTime);
        }

        // Update animator with smoothed speed value
        animator.SetFloat(animIDSpeed, currentAnimSpeed);

        // Handle running sound trigger/stop
        bool isCurrentlyRunning = (currentAnimSpeed == 1f) && !isAttacking;
        if (isCurrentlyRunning && !wasRunning)
        {
            AudioManager.Instance?.PlayRunningSound();
        }
        else if (!isCurrentlyRunning && wasRunning)
        {
            AudioManager.Instance?.StopRunningSound();
        }
        wasRunning = isCurrentlyRunning;
    }

    public void SetMoveInput(Vector2 input)
    {
        moveInput = input;
    }

    public void SetJumpInput(bool input)
    {
        jumpInput = input;
    }

    public void SetSprintInput(bool input)
    {
        sprintInput = input;
    }

    void OnDrawGizmosSelected()
    {
        // Show attack range in front
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position + Vector3.up * 1.0f + transform.forward * 0.5f, attackRange);

        // Show auto-target range
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, autoTargetRange);
    }
}

/// <summary>
/// States of the EnemyAI state machine.
/// </summary>
public enum EnemyState
{
    Idle,
    Patrol,
    Investigate,
    Alert,
    Chase,
    Flank,
    Attack,
    Retreat,
    Dead
}

/// <summary>
/// How alarmed an enemy is; it decays from Alerted to Suspicious to Calm over time.
/// </summary>
public enum EnemyAlertLevel
{
    Calm,
    Suspicious,
    Alerted,
    Combat
}

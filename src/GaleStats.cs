// Gale's stats, held by GaleInteracter.stats (a struct, so that the field always holds one).
[System.Serializable]
public struct GaleStats
{
    /// <summary>
    /// Current values sit beside their max_ counterparts; hp and attack powers are ints.
    /// </summary>
    public int hp, max_hp;
    public float stamina, max_stamina;
    public float battery_supply, max_battery_supply;
    public float lift_power;
    public int atk_power, stun_gun_atk_power;
}

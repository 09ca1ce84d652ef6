/*
 * Per-team mana state: recharge rate and current mana points.
 */
namespace Simulation
{
    public class TeamState
    {
        public int _manaRechargeRate;
        public int _currentManaPoints;
    }
}

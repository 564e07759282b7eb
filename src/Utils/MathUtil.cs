using UnityEngine;
using Data;
using Assets.Scripts.Boards;

namespace Utils
{

    public class MathUtil
    {
        /// <summary>
        /// Swap the floats a and b
        /// </summary>
        public static void Swap(ref float a, ref float b)
        {
            float tmp = a;
            a = b;
            b = tmp;
        }

        /// <summary>
        /// Return the angle of rotation between two objects (absolute coordinates).
        /// </summary>
        public static float RelativeAngle(GameObject a, GameObject b)
        {
            Vector2 v1 = a.transform.up;
            Vector2 v2 = b.transform.position - a.transform.position;

            // Atan2 of the cross and dot products gives the signed angle from a's up vector to b,
            // in degrees.
            return Mathf.Atan2(v1.x*v2.y - v2.x*v1.y, v1.x*v2.x + v1.y*v2.y) % (2*Mathf.PI)*Mathf.Rad2Deg;
        }

        /// <summary>
        /// Calculate cost for a ship. p.amount = currency the player HAS, price of the ship.price is how much of p_amount it costs
        /// </summary>
        public static int ShipPriceSoftToHardWithDiscount(Blueprint bp, long softAmount, long softCost, long hardCost)
        {
            float discount = 1f;

            //bulk discount
            discount -= Settings.Instance.GetBPDiscount(bp.requiredLevel);

            float hardPrice = (float)hardCost * discount;

            // The price covers only the soft currency the player still lacks. For example, holding
            // 300 of a 1000 soft cost leaves a ratio of 0.7, so a hard cost of 100 with no
            // discount gives 70.
            float ratio = 1f - (float)softAmount / softCost;

            // Rounds up, so any remaining shortfall costs at least 1 hard unit.
            return Mathf.CeilToInt(hardPrice * ratio);

        }
    }
}

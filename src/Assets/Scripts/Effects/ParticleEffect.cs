/*
 * Declares an Effect subtype that adds no behavior of its own.
 */
using UnityEngine;

namespace Assets.Scripts.Effects
{
    public class ParticleEffect : Effect
    {
    }
}

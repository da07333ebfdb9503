/*
 * Scales life-point changes by damage type for the damageable characters that derive from it. A
 * subclass passes a signed modifier and a DamageType to GetDamageFactor. The switch picks the
 * matching inspector factor, and only non-positive modifiers are multiplied by it.
 */
using System;
using System.Linq;
using UnityEngine;

namespace CustomLibrary {
    /**
     * Abstract class for the characters that can be damaged.
     *
     * Each type of damage suffered scales the damage taken by a factor set on the Unity editor.
     */
    public abstract class AbstractVulnerable : MonoBehaviour {
        /// <summary>
        /// Each factor is limited to 0 to 2 in the inspector: 0 cancels that damage type, 1 leaves
        /// it unchanged and 2 doubles it. The six fields below follow the same rule.
        /// </summary>
        [SerializeField] [Range(0f, 2f)] private float _explosionDamageTake = 1.0f;
        [SerializeField] [Range(0f, 2f)] private float _shootsDamageTake = 1.0f;
        [SerializeField] [Range(0f, 2f)] private float _crushDamageTake = 1.0f;
        [SerializeField] [Range(0f, 2f)] private float _fallDamageTake = 1.0f;
        [SerializeField] [Range(0f, 2f)] private float _meleeDamageTake = 1.0f;
        [SerializeField] [Range(0f, 2f)] private float _drownDamageTake = 1.0f;
        [SerializeField] [Range(0f, 2f)] private float _electroShockDamageTake = 1.0f;

        private float explosionDamageTake => _explosionDamageTake;
        private float shootsDamageTake => _shootsDamageTake;
        private float crushDamageTake => _crushDamageTake;
        private float fallDamageTake => _fallDamageTake;
        private float meleeDamageTake => _meleeDamageTake;
        private float drownDamageTake => _drownDamageTake;
        private float electroShockDamageTake => _electroShockDamageTake;

        protected float GetDamageFactor(float modifier, DamageType damageType) {
            // Modify the modifier passed instead from each damage type characterized on the Unity editor
            float factor;
            // DamageType.None and any unlisted value fall to the default factor of 1, so that
            // change passes through unscaled.
            switch (damageType) {
                case DamageType.Explosion:
                    factor = _explosionDamageTake;
                    break;
                case DamageType.Shoots:
                    factor = _shootsDamageTake;
                    break;
                case DamageType.Crush:
                    factor = _crushDamageTake;
                    break;
                case DamageType.Fall:
                    factor = _fallDamageTake;
                    break;
                case DamageType.Melee:
                    factor = _meleeDamageTake;
                    break;
                case DamageType.Drown:
                    factor = _drownDamageTake;
                    break;
                case DamageType.ElectroShock:
                    factor = _electroShockDamageTake;
                    break;
                default:
                    factor = 1.0f;
                    break;
            }

            // Positive modifiers come back as given. Zero or negative ones are multiplied by the
            // factor: with an Explosion factor of 0.5, -10 becomes -5, while +10 stays 10.
            return modifier > 0 ? modifier : modifier * factor;
        }
    }
}

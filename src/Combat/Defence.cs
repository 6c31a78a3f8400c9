/*
 * Holds defensive stats: a penetration resistance and dodge value, plus resistance profiles keyed
 * by DamageType subclass. Profiles come either from an artifact damage effect, resolved through
 * DamageType.ModelDamageEffectToType, or from a generic type argument. Both routes write one
 * dictionary.
 */
using System;
using System.Collections.Generic;

namespace Combat
{
	public abstract class Defence
	{
        protected Defence() { }

        /// <summary>
        /// Because keys are types, adding COLD by enum and ColdDamageType by generic register the
        /// same key.
        /// </summary>
        private Dictionary<Type, ResistanceProfile> resistanceProfiles = new Dictionary<Type, ResistanceProfile>();
        
        public bool IsInvincible;
        private float basePenetrationResistance = 0;
		private float baseDodge 				= 0;

		public float PenetrationResistance
		{
			get { return basePenetrationResistance; }
		}

		public float Dodge
		{
			get { return baseDodge; }
		}

		public Dictionary<Type, ResistanceProfile> GetResistanceProfiles()
		{
			// A shallow copy: callers may change entries freely, but the profile objects are
			// shared.
			return new Dictionary<Type, ResistanceProfile>(resistanceProfiles);
		}

        public void AddResistanceProfile(ArtifactTemplateManager.DamageEffects damageEffect, float baseResistance)
        {
            ResistanceProfile profile = new ResistanceProfile(baseResistance);
            Type type = DamageType.ModelDamageEffectToType(damageEffect);
            // Dictionary.Add throws on a duplicate. An unmapped effect throws earlier, leaving the
            // dictionary unchanged.
            resistanceProfiles.Add(type, profile);
        }
		
		public void AddResistanceProfile<T>(float baseResistance) where T : DamageType
		{
			ResistanceProfile profile = new ResistanceProfile(baseResistance);
			resistanceProfiles.Add(typeof(T), profile);
		}

        /// <summary>
        /// Both values start at 0 until this overwrites them.
        /// </summary>
        public void SetDefenceParameters(float resistance, float dodge)
        {
            basePenetrationResistance = resistance;
            baseDodge = dodge;
        }

        public class ResistanceProfile
		{
            public readonly float BaseResistance;
			public ResistanceProfile(float baseResistance)
			{
			    BaseResistance = baseResistance;
			}
		}
	}
}

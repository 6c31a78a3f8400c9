/*
 * Maps each artifact damage effect to a DamageType subclass and returns that subclass as a Type.
 * Callers such as Defence can then key resistances by class rather than by enum value. The nine
 * subclasses carry no state or behaviour, so they differ only by their type.
 */
using System;
using System.Collections.Generic;

namespace Combat
{
	public abstract class DamageType
	{
	    protected DamageType() { }

	    /// <summary>
	    /// Nine entries. BASE maps to PhysicalDamageType, not to a class with a matching name. A
	    /// DamageEffects value with no entry here makes every lookup for it throw.
	    /// </summary>
	    private static readonly Dictionary<ArtifactTemplateManager.DamageEffects, Type> damageEffectsToTypes = new Dictionary<ArtifactTemplateManager.DamageEffects, Type>(EnumComparer<ArtifactTemplateManager.DamageEffects>.Comparer)
		{
			{ ArtifactTemplateManager.DamageEffects.BASE,     typeof(PhysicalDamageType)},
			{ ArtifactTemplateManager.DamageEffects.COLD,     typeof(ColdDamageType)},
			{ ArtifactTemplateManager.DamageEffects.HEAT,     typeof(HeatDamageType)},
			{ ArtifactTemplateManager.DamageEffects.NEURAL,   typeof(NeuralDamageType)},
			{ ArtifactTemplateManager.DamageEffects.SHOCK,    typeof(ShockDamageType)},
			{ ArtifactTemplateManager.DamageEffects.CHEMICAL, typeof(ChemicalDamageType)},
			{ ArtifactTemplateManager.DamageEffects.CYBER,    typeof(CyberDamageType)},
			{ ArtifactTemplateManager.DamageEffects.SONIC,    typeof(SonicDamageType)},
			{ ArtifactTemplateManager.DamageEffects.SPECTRAL, typeof(SpectralDamageType)},
		};

	    /// <summary>
	    /// Returns the class itself, not an instance; for example, COLD yields
	    /// typeof(ColdDamageType).
	    /// </summary>
	    public static Type ModelDamageEffectToType(ArtifactTemplateManager.DamageEffects damageEffect)
	    {
	        Type returnType;
	        // A missing effect raises a plain Exception that names the effect, instead of
	        // returning null.
	        if (!damageEffectsToTypes.TryGetValue(damageEffect, out returnType))
	        {
	            throw new Exception($"Damage type doesn't exist for effect! \"{damageEffect.ToString()}\"!");
	        }
	        return returnType;
	    }
	}

	public class ChemicalDamageType : DamageType
	{
		public ChemicalDamageType() {}
	}

	public class ColdDamageType : DamageType
	{
		public ColdDamageType() {}
	}

	public class CyberDamageType : DamageType
	{
		public CyberDamageType() {}
	}

	public class HeatDamageType : DamageType
	{
		public HeatDamageType() {}
	}

	public class NeuralDamageType : DamageType
	{
		public NeuralDamageType() {}
	}

	public class PhysicalDamageType : DamageType
	{
		public PhysicalDamageType() {}
	}

	public class ShockDamageType : DamageType
	{
		public ShockDamageType() {}
	}

	public class SonicDamageType : DamageType
	{
		public SonicDamageType() {}
	}

	public class SpectralDamageType : DamageType
	{
		public SpectralDamageType() {}
	}
}

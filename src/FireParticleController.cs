/*
 * Scales the size and alpha of four particle systems to show how strong a fire is, and restores
 * their captured base values when the fire is put out. Start records the baselines. SetState
 * scales from those stored values rather than the current ones, so repeated calls don't compound.
 * Deactivate puts the baselines back before hiding the object.
 */
using Game;
using UnityEngine;

public class FireParticleController : MonoBehaviour
{
	public ParticleSystem fireParticle;
	public ParticleSystem sparklesParticle;
	public ParticleSystem glowParticle;
	public ParticleSystem smokeParticle;

	public float fireParticleStartSize;
	public float sparklesParticleStartSize;
	public float glowParticleStartSize;
	public float smokeParticleStartSize;
	public Color fireParticleStartColor;
	public Color glowParticleStartColor;
	

	private void Start()
	{
		// The fire size is forced to 8 before it is captured, so 8 becomes its stored base.
		fireParticle.startSize = 8;
		fireParticleStartSize = fireParticle.startSize;
		sparklesParticleStartSize = sparklesParticle.startSize;
		glowParticleStartSize = glowParticle.startSize;
		smokeParticleStartSize = smokeParticle.startSize;
		fireParticleStartColor = fireParticle.startColor;
		glowParticleStartColor = glowParticle.startColor;
	}

	public void SetState( float state )
	{
		// State 1 gives full size and alpha, while state 0 still keeps 60% size and 20% alpha;
		// e.g. state 0.5 gives scale 0.8 and alpha 0.6. State is not clamped here.
		float scaleCoef = 0.6f + 0.4f * state;
		float alphaCoef = 0.2f + 0.8f * state;

		fireParticle.startSize = fireParticleStartSize * scaleCoef;
		sparklesParticle.startSize = sparklesParticleStartSize * scaleCoef;
		glowParticle.startSize = glowParticleStartSize * scaleCoef;
		smokeParticle.startSize = smokeParticleStartSize * scaleCoef;
		// Only fire and glow fade; sparkles and smoke only shrink.
		fireParticle.startColor = fireParticleStartColor.SetAlpha( fireParticleStartColor.a * alphaCoef );
		glowParticle.startColor = glowParticleStartColor.SetAlpha( glowParticleStartColor.a * alphaCoef );
	}

	public void Deactivate()
	{
		// Restoring the base values before hiding means the next window that takes this object
		// from the pool starts at full strength.
		fireParticle.startSize = fireParticleStartSize;
		sparklesParticle.startSize = sparklesParticleStartSize;
		glowParticle.startSize = glowParticleStartSize;
		smokeParticle.startSize = smokeParticleStartSize;
		fireParticle.startColor = fireParticleStartColor;
		glowParticle.startColor = glowParticleStartColor;

		gameObject.SetActive( false );
	}
}

/*
 * The base for visual effects that expose two completion flags, visual and complete, which owners
 * poll. Initialize stores the target and source poses before Start. Start collects child particle
 * systems and animators, applies the time scale, then calls the overridable Start_Internal. Each
 * Update pushes the mesh renderer into the particle shape modules once, advances scaled time for
 * the optional timeouts, then calls Update_Internal. By default Update_Internal sets both flags
 * once no particle system is playing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class VFXBase : MonoBehaviour
{
	public bool UseTimeout;
	public float VisualTimeOut = 1f;
	public float CompleteTimeOut = 2f;
	protected List<ParticleSystem> _particleSystems = new List<ParticleSystem>();
	protected List<Animator> _animators = new List<Animator>();
	protected float _timeScale = 1f;

	protected Vector3 _position;
	protected Quaternion _rotation;
	protected Vector3 _sourcePosition;
	protected Quaternion _sourceRotation;

	protected bool _isVisuallyDone;
	protected bool _isCompletelyDone;

	private bool _initialized;
	private float _time = 0;

	protected MeshRenderer _meshRenderer;
	private bool _meshRendererSet;

	public bool VisuallyDone
	{
		get { return _isVisuallyDone; }
	}

	public bool CompletelyDone
	{
		get { return _isCompletelyDone; }
	}

	public void Initialize(Vector3 position, Quaternion rotation, Vector3 sourcePosition, Quaternion sourceRotation)
	{
		_position = position;
		_rotation = rotation;
		_sourcePosition = sourcePosition;
		_sourceRotation = sourceRotation;
		_isVisuallyDone = false;
		_isCompletelyDone = false;
		// Start_Internal moves only initialized effects; without Initialize the object keeps the
		// transform it spawned with.
		_initialized = true;
	}

	public void Start()
	{
		_time = 0;

		ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem>();

		if (particleSystems != null)
		{
			for (int i = 0; i < particleSystems.Length; i++)
			{
				_particleSystems.Add(particleSystems[i]);

				// MainModule is a struct view onto the particle system, so assigning through this
				// copy still changes the system.
				ParticleSystem.MainModule mainModule = particleSystems[i].main;
				mainModule.simulationSpeed = _timeScale;
			}
		}

		Animator[] animators = GetComponentsInChildren<Animator>();

		if (animators != null)
		{
			for (int i = 0; i < animators.Length; i++)
			{
				_animators.Add(animators[i]);
				animators[i].speed = _timeScale;
			}
		}

		Start_Internal();
	}

	protected virtual void Start_Internal()
	{
		if (_initialized)
		{
			transform.position = _position;
			transform.rotation = _rotation;
		}
	}

	private void Update()
	{
		// The renderer is applied on the first Update, not when it is set, so SetMeshRenderer must
		// be called before that frame to take effect.
		SetMeshRenderer_Internal();

		// Time is scaled. For example, with _timeScale 0.5 and VisualTimeOut 1, the visual flag is
		// set after two real seconds.
		_time += Time.deltaTime * _timeScale;

		if (UseTimeout && _time >= VisualTimeOut)
		{
			_isVisuallyDone = true;
		}

		if (UseTimeout && _time >= CompleteTimeOut)
		{
			_isCompletelyDone = true;
		}

		Update_Internal();
	}

	/// <summary>
	/// Effects without particle systems rely only on the timeouts, and flags are never cleared once
	/// set.
	/// </summary>
	protected virtual void Update_Internal()
	{
		// if we don't have any effects, wait until our timeout before removing ourselves
		if (_particleSystems.Count > 0)
		{
			bool done = true;

			foreach (var ps in _particleSystems)
			{
				if (ps.isPlaying)
				{
					done = false;
				}
			}

			if (done)
			{
				_isVisuallyDone = true;
				_isCompletelyDone = true;
			}
		}
	}

	/// <summary>
	/// This reaches only systems that are already collected. Before Start the lists are empty, and
	/// Start applies the stored value later.
	/// </summary>
	public void SetTimeScale(float timeScale)
	{
		_timeScale = timeScale;

		foreach (var ps in _particleSystems)
		{
			ParticleSystem.MainModule mainModule = ps.main;
			mainModule.simulationSpeed = _timeScale;
		}

		foreach (var animator in _animators)
		{
			animator.speed = _timeScale;
		}
	}

	public void SetMeshRenderer(MeshRenderer mr)
	{
		_meshRenderer = mr;
	}

	private void SetMeshRenderer_Internal()
	{
		if (!_meshRendererSet)
		{
			foreach (var ps in _particleSystems)
			{
				ParticleSystem.ShapeModule shapeModule = ps.shape;
				shapeModule.meshRenderer = _meshRenderer;
			}

			_meshRendererSet = true;
		}
	}
}

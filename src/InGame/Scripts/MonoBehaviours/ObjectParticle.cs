/*
 * Moves a sprite particle each frame by its speed and spin, applying gravity and per-axis drag,
 * optionally bouncing off a floor height, and fading its sprites over Life before destroying the
 * object.
 */
using UnityEngine;

public class ObjectParticle : MonoBehaviour
{
	public float Life;

	public Vector3 AngleSpeed;

	public Vector3 Speed;

	public Vector3 Drag = Vector3.one;

	public Vector3 Gravity;

	public bool UseBounce;

	public Vector3 BounseKoef = new Vector3(.9f, -.5f, .9f);

	SpriteRenderer[] Spr;

	Transform Trans;

	float Time;

	public float FloorLevel;

	// Use this for initialization
	void Awake ()
	{
		Spr = GetComponentsInChildren<SpriteRenderer> ();

		Trans = transform;

		hideFlags = HideFlags.HideInHierarchy;
	}


	void Start ()
	{
		// A particle that starts below FloorLevel uses its start height as the floor, so it does
		// not bounce at once.
		if (Trans.position.y < FloorLevel)
			FloorLevel = Trans.position.y;
	}

	// Update is called once per frame
	void Update ()
	{
		Trans.localPosition += Speed * UnityEngine.Time.deltaTime;
		Trans.Rotate (AngleSpeed * UnityEngine.Time.deltaTime);
		bool bounse = false;

		Speed = Vector3.Scale (Speed + Gravity * UnityEngine.Time.deltaTime, Drag);

		if (UseBounce) {
			if (Trans.localPosition.y <= FloorLevel && Speed.y < 0) {
				bounse = true;

				Trans.localPosition = Trans.localPosition.SetY (FloorLevel - .005f);
				Speed = Vector3.Scale (Speed, BounseKoef);
			}
		}

		for (int i = Spr.Length - 1; i >= 0; i--) {
			// Alpha 4 - 4t / Life stays at or above 1 until three quarters of Life; with Life 2,
			// it is 1 at 1.5 s and 0 at 2 s.
			Spr [i].color = new Color (1, 1, 1, Life > 0 ? 4 - 4 * Time / Life : 1);
		}
		if (Life > 0) {
			if (Time > Life) {
				Destroy (gameObject);
			}
			Time += UnityEngine.Time.deltaTime;
		} else if (bounse && Speed.sqrMagnitude < .01f) {
			// Without Life, only this component is removed once a bounce leaves the speed under
			// 0.1, so the object rests where it stopped.
			Destroy (this);
		}
	}
}

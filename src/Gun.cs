/*
 * Handles the visible side of one gun firing. Start caches the barrel's rest position and looks up
 * the muzzle-flash prefab for the MuzzleFlash type. Shoot then spawns a scaled flash at the
 * locator, starts the recoil coroutine and sends an immediate Fire event. The coroutine is a small
 * state machine that slides the barrel along one of six local axes by a 0..1 fraction of
 * RetractionDistance and back to rest.
 */
using UnityEngine;

public class Gun : MonoBehaviour
{
    // --- ids ---
    public int Index;
    public int TurretIndex;

    // --- turret ---
    [Header("Turret")]
    public bool		TurretMounted = true;
    public float	RetractionSpeed = 10.0f;
    public float	RetractionDistance = 1.0f;
    public float	ExtractionSpeed = 4.0f;
    /// <summary>
    /// The order of these values must match the order of _directions, because RetractionAxis is
    /// cast to int to index it: PositiveX picks Vector3.right, and NegativeZ picks Vector3.back.
    /// </summary>
    public enum RetractionDirection
    {
        PositiveX,
        NegativeX,
        PositiveY,
        NegativeY,
        PositiveZ,
        NegativeZ
    };
    public RetractionDirection		RetractionAxis = RetractionDirection.NegativeZ;
    public float	MuzzleFlashScale = 1.0f;

    // --- barrel ---
    [Space(10)]
    [Header("Barrel")]
    public GameObject BarrelObject;

    // --- muzzle ---
    [Space(10)]
    [Header("Muzzle")]
	public Tank.MuzzleFlashType MuzzleFlash;
    public GameObject MuzzleFlashLocator;

    // --- recoil ---
    [Space(10)]
    [Header("Recoil")]
    public float RecoilForce = 500;

    // --- private ---
    private static Vector3[] _directions = new Vector3[]
    {
        Vector3.right,
        Vector3.left,
        Vector3.up,
        Vector3.down,
        Vector3.forward,
        Vector3.back
    };
    /// <summary>
    /// Every recoil frame offsets from this rest position rather than from the current one, so
    /// repeated shots do not make the barrel drift.
    /// </summary>
    private Vector3 _originalPosition = new Vector3();
    private GameObject _muzzleFlashPrefab = null;


    // ---------------------------------------------------------------
    public void Start()
    {
        Preload();
    }

    // ---------------------------------------------------------------
    private void Preload()
    {
        if ( BarrelObject != null )
            _originalPosition = BarrelObject.transform.localPosition;

        // Looked up once; if the lookup yields null, SpawnMuzzleFlash skips the flash on every
        // shot.
        _muzzleFlashPrefab = AssetLoader.Instance.GetPrefabByKey(EnumHelpers.MuzzleFlashTypeToKey(MuzzleFlash));
    }

    // ---------------------------------------------------------------
    // Get the forward direction of a gun when fired (direction from the attachment point)
    // ---------------------------------------------------------------
    public Vector3 GetAimDirection()
    {
        Vector3 direction = Vector3.forward;
        if ( MuzzleFlashLocator != null )
        {
            // Rotating forward by the locator's world rotation gives the locator's local +Z in
            // world space; without a locator the world forward axis is returned.
            direction = MuzzleFlashLocator.transform.rotation * Vector3.forward;
        }

        return direction;
    }

    // ---------------------------------------------------------------
    // Fire!
    // ---------------------------------------------------------------
    public void Shoot()
    {
        SpawnMuzzleFlash();
        // The coroutine is started by its name as a string, so renaming PlayBarrelAnimation means
        // changing this string too. A shot fired during an earlier animation runs a second
        // coroutine alongside it, and both write the barrel position every frame.
        StartCoroutine( "PlayBarrelAnimation" );
        Prilalio.Events.ImmediateEventManager.SendEvent(Prilalio.Events.ImmediateEventManager.ImmediateEventType.Fire);
    }

    // ---------------------------------------------------------------
    private void SpawnMuzzleFlash()
    {
        if (MuzzleFlashLocator != null && _muzzleFlashPrefab != null)
        {
            GameObject muzzleFlash = Instantiate(_muzzleFlashPrefab, MuzzleFlashLocator.transform.position, MuzzleFlashLocator.transform.rotation) as GameObject;
            if (muzzleFlash != null)
                muzzleFlash.transform.localScale = muzzleFlash.transform.localScale * MuzzleFlashScale;
        }
    }

    // ---------------------------------------------------------------
    // Play the gun animation
    // ---------------------------------------------------------------
    private System.Collections.IEnumerator PlayBarrelAnimation()
    {
        // Barrel recoil
        RetractionState state = RetractionState.Retracting;
        // Worked timing with SpeedScale 1 at 60 fps: retracting adds 10/60 ≈ 0.167 per frame and
        // reaches 1 in about 6 frames. Extracting at speed 4 removes about 0.067 per frame and
        // returns to 0 in about 15 frames.
        float retraction = 0.0f;
        while ( state != RetractionState.Done )
        {
            switch( state )
            {
                case RetractionState.Retracting:
                {
                    // Both phases are multiplied by StateObjectInGame.SpeedScale, so the whole
                    // animation speeds up or slows down with it.
                    retraction += Time.deltaTime * RetractionSpeed * StateObjectInGame.SpeedScale;
                    if ( retraction >= 1.0f )
                    {
                        // Clamping keeps an overshooting frame from pushing the barrel past
                        // RetractionDistance.
                        retraction = 1.0f;
                        state = RetractionState.Extracting;
                    }
                    break;
                }
                
                case RetractionState.Extracting:
                {
                    retraction -= Time.deltaTime * ExtractionSpeed * StateObjectInGame.SpeedScale;
                    if ( retraction <= 0.0f )
                    {
                        retraction = 0.0f;
                        // On this last pass the position below is still written with retraction 0,
                        // so the barrel ends exactly at rest before the loop exits.
                        state = RetractionState.Done;
                    }
                    break;
                }
            }

            if ( BarrelObject != null )
                BarrelObject.transform.localPosition = _originalPosition + _directions[(int)RetractionAxis] * RetractionDistance * retraction;

            yield return new WaitForEndOfFrame();
        }
    }

    // ---------------------------------------------------------------
    private enum RetractionState
    {
        Retracting,
        Extracting,
        Done
    };
}

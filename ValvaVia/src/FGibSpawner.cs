using UnityEngine;
using System;

///<summary>
/// Spawns prefabs that include components that represent Gibbish functions. 
/// This version is capable of dynamicaly changing the spawn rate of the gibs.
///</summary>

public class FGibSpawner : MonoBehaviour 
{
    /// <summary>
    /// Emits gib bursts from GibInfo every SpawnDelay seconds until MaxGibSpawns is reached, then
    /// destroys itself.
    /// </summary>
    public FGibInfo GibInfo;
    public GameObject ForceTarget;

    public Color? XformColor1 { get; set; }
    public Color? XformColor2 { get; set; }

    /// <summary>
    /// Zero or negative means emit forever.
    /// </summary>
    public int MaxGibSpawns = -1;
    public float SpawnDelay = .1f;
    
    /// <summary>
    /// Starting at zero makes the first Update emit immediately.
    /// </summary>
    protected float mTimeTilNextEmit = 0;
    protected float mLastTime = 0;
    
    protected int mGibSpawnCounter = 0;

    private void Start()
    {
        mGibSpawnCounter = 0;
        // Real time is used, so emission continues at the same rate when game time is scaled or
        // paused.
        mLastTime = Time.realtimeSinceStartup;
    }

    private void Update() 
    {
        // Count Gibs and Self-Destroy after desired total has been emitted.
        if ( MaxGibSpawns > 0 && mGibSpawnCounter >= MaxGibSpawns ) 
        {
            Destroy( gameObject );
            return;
        }

        // Prevent ridiculous number of spawns

        if ( SpawnDelay < .01f )
        {
            // Floor keeps the catch-up loop below bounded; a zero delay would loop forever.
            SpawnDelay = .01f;
        }

        // Dynamically track spawned gibs
        float time = Time.realtimeSinceStartup;
        float deltaTime = time - mLastTime;

        mLastTime = time;
        mTimeTilNextEmit -= deltaTime;

        // If it's not yet time to spawn, exit.
        if ( mTimeTilNextEmit > 0 )
        {
            return;
        }

        // Determine Impact Direction.
        Vector3 impactDir;
        if ( ForceTarget != null )
        {
            // Aims bursts from this object toward the target; if both positions coincide the
            // direction is zero.
            impactDir = ( ForceTarget.transform.position - transform.position );
            impactDir.Normalize();
        }
        else
        {
            impactDir = transform.forward;
        }

        // Crank some Gibs!
        while( mTimeTilNextEmit <= 0  )
        {
            GibInfo.SpawnGibs( gameObject, null, impactDir, XformColor1, XformColor2 );
            mTimeTilNextEmit += SpawnDelay;
            mGibSpawnCounter++;

            // Count Gibs and Self-Destroy after desired total has been emitted.
            if ( MaxGibSpawns > 0 && mGibSpawnCounter >= MaxGibSpawns ) 
            {
                Destroy( gameObject );
                return;
            }
        }
    }

    void OnDrawGizmos()
    {
        if ( GibInfo != null && GibInfo.HasGibs )
        {
            GibInfo.DrawSpawnGizmo( gameObject );
        }
    }

    public void SetXform1( Color? color )
    {
        XformColor1 = color;
    }

    public void SetXform2( Color? color )
    {
        XformColor2 = color;
    }
}

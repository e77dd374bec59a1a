/*
 * Per-soldier state for a drawn unit member: animation and rotation timing, position, death and
 * removal, visibility alpha, offset and limbering timers, and a short navmesh path. Clear resets
 * every field to its start value, so a Dot can be reused. The copy constructor duplicates another
 * Dot but gives it its own path array. BuildPath fills that array with a path from pos to a target
 * on the soldier navmesh area, using static buffers shared by all Dots.
 */
using System;
using UnityEngine;

[Serializable]
public class Dot
{
    /// <summary>
    /// Shared by every Dot so that BuildPath allocates nothing. Each call overwrites them, so their
    /// contents are valid only until the next call.
    /// </summary>
    private	static		NavMeshPath		navMeshPath	= new NavMeshPath();
    /// <summary>
    /// Only x and z are ever written and y stays 0, so the 2D pos maps its x to x and its y to z.
    /// </summary>
    private	static		Vector3			tmpV1		= Vector3.zero;
    private	static		Vector3			tmpV2		= Vector3.zero;
    
    public	EAnimation 					animation;
	public	EDeathAnimation				deathAnimation;
	public	float						lastAnimationSwitchTime;
    public	int							rotationIndex;
    public	float 						lastRotationSwitchTime;
	public	AnimationFrame				frame;
	public	float						animationStartTime;
	public	float						animationOffsetTime;
    public	Vector2						pos;
	public	Vector2						meleePos;
	public	Vector3						placeHolderPos;
	public	bool						isAlive;
	public	float						timeOfDeath;
	public	float						freezeTime;
	public	Vector2						deadOffset;
	public	Vector2						currentDeadOffset;
    public	bool						readyToRemove;
	public	int							placeholderX;
	public	int							placeholderY;
	public	int							fortificationInd = -1;
	public	float						losAlpha;
	public	float						altitude;
	public	bool						isMasked;
	public	bool						followDot;
	public	Dot							targetDot;
	public	bool						freezePosition;
	public	int							enemyCount;
	public	float						targetingTime;
	public	float						targetStopDistance;
	public	GOAP.Modifier.Regiment.EOffset	lastOffsetState;
	public GOAP.Modifier.Regiment.EOffset	newOffsetState;
	public	float						newOffsetTime;
	public	float						nextSpeedModifierTime;
	public	float						randomSpeedModifier;
	public	float						startLimberingTime;
	public	float						stopLimberingTime;
	public	int							losInd;
	public	float						renderAlpha;
	public	bool						showHightlight;
    
    public	bool						inMelee;
    public	int							pathCornersIndex;
    /// <summary>
    /// Fixed five-slot corner buffer. Only the first pathCornersCount entries are valid, and
    /// pathCornersIndex is the next corner to reach, or -1 when there is no path.
    /// </summary>
    public	Vector3[]					pathCorners;
    public	int							pathCornersCount;
    public	Vector2						pathTarget;
    
    public Dot()
    {
        Clear();
    }
    
    /// <summary>
    /// Copies the path into a new five-slot array instead of sharing it, so the source must hold at
    /// least five corners; every Dot set up through Clear does. targetDot stays a shared reference.
    /// </summary>
    public Dot(Dot d)
    {
        animation						= d.animation;
        lastAnimationSwitchTime			= d.lastAnimationSwitchTime;
        rotationIndex					= d.rotationIndex;
        lastRotationSwitchTime			= d.lastRotationSwitchTime;
        frame							= d.frame;
        animationStartTime				= d.animationStartTime;
        animationOffsetTime				= d.animationOffsetTime;
        pos								= d.pos;
        meleePos						= d.meleePos;
        placeHolderPos					= d.placeHolderPos;
        isAlive							= d.isAlive;
        timeOfDeath						= d.timeOfDeath;
        freezeTime						= d.freezeTime;
        deadOffset						= d.deadOffset;
        currentDeadOffset				= d.currentDeadOffset;
        readyToRemove					= d.readyToRemove;
        placeholderX						= d.placeholderX;
        placeholderY						= d.placeholderY;
        losAlpha						= d.losAlpha;
        altitude						= d.altitude;
        followDot						= d.followDot;
        targetDot						= d.targetDot;
        freezePosition					= d.freezePosition;
        enemyCount						= d.enemyCount;
        targetingTime					= d.targetingTime;
        targetStopDistance				= d.targetStopDistance;
        lastOffsetState				    = d.lastOffsetState;
        newOffsetState					= d.newOffsetState;
        newOffsetTime					= d.newOffsetTime;
        nextSpeedModifierTime			= d.nextSpeedModifierTime;
        randomSpeedModifier				= d.randomSpeedModifier;
        startLimberingTime				= d.startLimberingTime;
        stopLimberingTime				= d.stopLimberingTime;
        losInd							= d.losInd;
        renderAlpha						= d.renderAlpha;
        showHightlight					= d.showHightlight;
        inMelee							= d.inMelee;
        pathCornersIndex				= d.pathCornersIndex;
        pathCornersCount				= d.pathCornersCount;
        pathTarget						= d.pathTarget;
        fortificationInd				= d.fortificationInd;
        
        pathCorners						= new Vector3[5];
        Array.Copy(d.pathCorners, pathCorners, 5);
    }
    
    public void Clear()
    {
        animation						= EAnimation.Idle;
		deathAnimation					= EDeathAnimation.MaxSize;
		// Switch times start at float.MinValue, the lowest float, so they come before any real
		// time.
		lastAnimationSwitchTime			= float.MinValue;
		rotationIndex					= 0;
		lastRotationSwitchTime			= float.MinValue;
		frame							= null;
		// The animation clock restarts from the current game time on each Clear.
		animationStartTime				= RuntimeVars.time;
		animationOffsetTime				= 0.0f;
		pos								= Vector2.zero;
		meleePos						= Vector2.zero;
		placeHolderPos					= Vector3.zero;
		isAlive							= true;
		timeOfDeath						= 0.0f;
		freezeTime						= 0.0f;
		deadOffset						= Vector2.zero;
		currentDeadOffset				= Vector2.zero;
		readyToRemove					= false;
		// Placeholder coordinates, the path index and fortificationInd all use -1 as their cleared
		// value.
		placeholderX						= -1;
		placeholderY						= -1;
		losAlpha						= 0.0f;
		altitude						= 0.0f;
		followDot						= false;
		targetDot						= null;
		freezePosition					= false;
		enemyCount						= 0;
		targetingTime					= 0.0f;
		targetStopDistance				= 0.0f;
		lastOffsetState				    = GOAP.Modifier.Regiment.EOffset.Idle;
		newOffsetState					= GOAP.Modifier.Regiment.EOffset.Idle;
		newOffsetTime					= 0.0f;
		nextSpeedModifierTime			= 1.0f;
		randomSpeedModifier				= 0.0f;
		startLimberingTime				= 0.0f;
		stopLimberingTime				= 0.0f;
		losInd							= 0;
		renderAlpha						= 0.0f;
		showHightlight					= true;
		inMelee							= false;
		pathCornersIndex				= -1;
        
        // The path buffer is kept across Clear calls and allocated only the first time, so reusing
        // a Dot does not reallocate it.
        if(pathCorners == null)
            pathCorners					= new Vector3[5];
        
		pathCornersCount				= 0;
		pathTarget						= Vector2.zero;
		fortificationInd				= -1;
    }
    
    /// <summary>
    /// Places pos and the target on the navmesh x/z plane at height 0 and asks for a path limited
    /// to the soldier area mask.
    /// </summary>
    public void BuildPath(float x, float y)
    {
        tmpV1.x = pos.x;
        tmpV1.z = pos.y;
        
        tmpV2.x = x;
        tmpV2.z = y;
        
        if(NavMesh.CalculatePath(tmpV1, tmpV2, NavMeshArea.SoldierAreaMask, navMeshPath))
        {
            // Corner 0 is the start point, so following begins at index 1. At most five corners
            // are kept, because the non-alloc call fills only as many as the buffer holds.
            pathCornersIndex			= 1;
            pathCornersCount			= navMeshPath.GetCornersNonAlloc(pathCorners);
            pathTarget.x = x;
            pathTarget.y = y;
        }
        else
            pathCornersIndex			= -1;
    }
}

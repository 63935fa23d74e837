/*
 * Produces one float per sound instance in one of four modes chosen by controlType: a constant, a
 * curve sampled at the instance's normalized time, or a blend between two constants or two curves
 * weighted by the instance's random value. Initialize binds the chosen mode to updateAction, so it
 * must run before UpdateValue can return anything but minValue. OnValidate rebinds the mode when
 * it is called during play, so a changed controlType takes effect.
 */
using UnityEngine;
using System;

/// <summary>
/// This class defines update behaviors and ranges for positioning, spreading, volume, panning and pitch of
/// sound factory instances.
/// </summary>
[Serializable]
public class SoundFactoryControl
{
	public float		minValue = 1.0f;
	public float		maxValue = 1.0f;
			
	// curve version
	public AnimationCurve	minCurve;
	public AnimationCurve	maxCurve;
	
	public SoundFactoryControlType controlType;
	
	public delegate float UpdateAction(SoundFactoryInstance instance);
	private UpdateAction	updateAction;
	
    public SoundFactoryControl(float minValue, float maxValue, SoundFactoryControlType controlType) {
    	this.minValue = minValue;
    	this.maxValue = maxValue;
    	this.controlType = controlType;
    }
	
    public void Initialize() {
    	// With None, no case matches and any earlier binding stays; UpdateValue ignores it by
    	// checking controlType itself.
    	switch (controlType) {
    		case SoundFactoryControlType.Constant:
    			updateAction = UpdateConstant;
    			break;
    		case SoundFactoryControlType.Curve:
    			updateAction = UpdateCurve;
    			break;
    		case SoundFactoryControlType.RandomBetweenConstants:
    			updateAction = UpdateBetweenConstants;
    			break;
    		case SoundFactoryControlType.RandomBetweenCurves:
    			updateAction = UpdateBetweenCurves;
    			break;
    	}
    }
    
    float UpdateBetweenCurves(SoundFactoryInstance instance) {
    	// Both curves are sampled at the same time and blended by the instance's fixed random
    	// value, so each instance keeps its own path between them.
    	return Mathf.Lerp(minCurve.Evaluate(instance.normalizedTime), 
    			          maxCurve.Evaluate(instance.normalizedTime), instance.randomValue);
    }
    
    float UpdateBetweenConstants(SoundFactoryInstance instance) {
    	// For example, min 0.8, max 1.2 and randomValue 0.5 give 1.0.
    	return Mathf.Lerp(minValue, maxValue, instance.randomValue);
    }
    
    float UpdateConstant(SoundFactoryInstance instance) {
    	return minValue;
    }
    
    float UpdateCurve(SoundFactoryInstance instance) {
    	return minCurve.Evaluate(instance.normalizedTime);
    }
    
    public bool UpdateValue(SoundFactoryInstance instance, out float value) {
    	if (updateAction != null && controlType != SoundFactoryControlType.None) {
	    	value = updateAction(instance);
    		return true;
    	} else {
    		// Returning false tells callers no mode is active, while value still holds minValue as
    		// a fallback.
    		value = minValue;
    		return false;
    	}
    }
    	
	void OnValidate() {
    	if (Application.isPlaying) {
    		Initialize();
    	}
    }
}

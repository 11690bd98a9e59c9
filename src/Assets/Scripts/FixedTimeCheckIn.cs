/*
 * Reports whether strictly more than secondsToCheckIn seconds have passed since construction or
 * the last Reset. Callers must call Reset to start a new interval.
 */
using System;
using UnityEngine;

public class FixedTimeCheckIn
{
    public System.DateTime lastCheckIn;
    public float secondsToCheckIn = 1.0F;
    public FixedTimeCheckIn()
    {
        lastCheckIn = System.DateTime.UtcNow;
    }


    public bool ShouldCheckIn()
    {
        return (System.DateTime.UtcNow - lastCheckIn).TotalSeconds > secondsToCheckIn;
    }
    public void Reset()
    {
        lastCheckIn = System.DateTime.UtcNow;
    }
}

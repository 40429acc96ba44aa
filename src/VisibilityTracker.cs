/*
 * Logs the current call stack whenever this object is enabled, and as a warning whenever it is
 * disabled.
 */
using UnityEngine;
using System;

public class VisibilityTracker : MonoBehaviour
{
    void OnDisable()
    {
        Debug.LogWarning("[Tracker] PropertiesEditor got disabled!\nStack:\n" + Environment.StackTrace);
    }

    void OnEnable()
    {
        Debug.Log("[Tracker] PropertiesEditor got enabled.\nStack:\n" + Environment.StackTrace);
    }
}

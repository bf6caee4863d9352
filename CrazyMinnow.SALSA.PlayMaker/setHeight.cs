using UnityEngine;

/// <summary>
/// Both Unity callbacks are empty, so attaching this changes nothing.
/// </summary>
public class setHeight : MonoBehaviour {
    
    /// <summary>
    /// Start this instance.
    /// </summary>
    void Start () {
    }
    
    /// <summary>
    /// Update this instance.
    /// </summary>
    void Update () {
    }
}

using UnityEngine;

/// <summary>
/// Has no fields and empty callbacks, so attaching it has no effect.
/// </summary>
public class SpriteMover : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}

/*
 * Attachable Unity component whose Start and Update methods do nothing.
 */
using UnityEngine;

public class ProducerInfo : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}

/*
 * A component that holds only a splash duration value for other code to read.
 */
using UnityEngine;

namespace Component_Commerce
{
    public class SplashScreen : MonoBehaviour
    {

        public float Duration;
    }
}

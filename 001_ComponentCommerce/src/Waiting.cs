/*
 * Panel type that adds no behavior beyond what Panel provides.
 */
using UnityEngine;

namespace Component_Commerce
{
    public class Waiting : Panel
    {
    }
}

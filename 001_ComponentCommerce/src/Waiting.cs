using DorderiaPlayer;
using UnityEngine;
using static DorderiaPlayer.DorderiaPlayerService;

namespace Component_Commerce
{
    /// <summary>
    /// Panel type shown while waiting; its behaviour comes from Panel.
    /// </summary>
    public class Waiting : Panel
    {
    }
}

using System.Linq;
using Dorredor.DOTS.MonoBehaviours;
using UnityEngine;
using UnityEngine.Scripting;

namespace Dorredor.SimSpaceStation.Common
{
    /// <summary>
    /// A system which requires access to a <see cref="StationController"/> but which may be called earlier in the
    /// initialization flow than the <see cref="StationController"/> gets instantiated.  For such systems, this base
    /// class provides a scheme in which:
    /// * <see cref="ReferenceCreatedSystemBase{T}.OnCreate"/>, the right time to acquire global static references of the
    /// type managed by this system, is adjusted to run late enough that the <see cref="StationController"/> is available.
    /// * This system's <see cref="World"/> is checked for a matching <see cref="StationController"/>, as opposed to merely
    /// taking any <see cref="StationController"/> in the scene.
    /// </summary>
    /// <typeparam name="T">The type being managed by this class. We need this to associate this system with that type.</typeparam>
    public abstract class StationControllerAwareSystemBase<T> : ReferenceCreatedSystemBase<T> where T : SystemTypeReference
    {
        protected StationController StationController;
        
        [Preserve]
        protected override void OnCreate()
        {
            // Runs the base creation step before the lookup below.
            base.OnCreate();
            // First throws if no StationController in the scene shares this system's World, so
            // this must run after the controller has been instantiated.
            StationController = Object.FindObjectsByType<StationController>().First(sc => sc.World == World);
        }

        /// <summary>
        /// Preserve keeps Unity's code stripping from removing this otherwise unreferenced
        /// constructor.
        /// </summary>
        [Preserve]
        protected StationControllerAwareSystemBase()
        {
        }
    }
}

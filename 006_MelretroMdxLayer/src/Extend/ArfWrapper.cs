/*
 * Holds an animation controller together with its frame hierarchy, cast to ModelFrame.
 * GetAcClonedArfWrapper returns a wrapper whose controller is a clone sized with the source's
 * limits, but which points to the same frame hierarchy, so each copy keeps its own track state
 * over one shared set of frames.
 */
using Microsoft.DirectX.Direct3D;
namespace Melretro.MdxLayer.Extend
{
	public sealed class ArfWrapper
	{
		public AnimationController AnimationController { get; private set; }
		public ModelFrame FrameHierarchy { get; private set; }

		public ArfWrapper(AnimationRootFrame arf)
		{
			AnimationController = arf.AnimationController;
			FrameHierarchy = (ModelFrame)arf.FrameHierarchy;
		}
		
		public ArfWrapper GetAcClonedArfWrapper()
		{
			return new ArfWrapper(
				AnimationController.Clone(
					AnimationController.MaxNumberAnimationOutputs,
					AnimationController.MaxNumberAnimationSets,
					AnimationController.MaxNumberTracks,
					AnimationController.MaxNumberEvents),
				FrameHierarchy);
		}

		private ArfWrapper(AnimationController controller, ModelFrame rootFrame)
		{
			AnimationController = controller;
			FrameHierarchy = rootFrame;
		}
	}
}

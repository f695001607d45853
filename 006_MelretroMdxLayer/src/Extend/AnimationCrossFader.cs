/*
 * Blends from the animation on track 0 to a newly chosen set over a given number of Update calls.
 * ChangeAnimation moves the current set to track 1, starts the new set on track 0 from its
 * beginning and resets the counter. Each later Update shifts weight one step toward track 0,
 * disables track 1 once the counter reaches the fade length, and advances the controller.
 */
using Microsoft.DirectX.Direct3D;

namespace Melretro.MdxLayer.Extend
{
	public class AnimationCrossFader
	{
		int crossFadeTime;//Frame
		int timeCounter;

		public void Update(AnimationController controller, int advanceTime)
		{
			#region 再生処理
			if (timeCounter < crossFadeTime)
			{
				timeCounter++;

				// Example: with crossFadeTime 10, the third call gives 0.3 to the new set and 0.7
				// to the old one, and the tenth call gives 1 and 0.
				float weight = (float)timeCounter / crossFadeTime;
				
				controller.SetTrackWeight(0, weight);
				controller.SetTrackWeight(1, 1f - weight);
			}
			else
			{
				controller.SetTrackWeight(0, 1);
				controller.SetTrackEnable(1, false);
			}
			controller.AdvanceTime(advanceTime);
			#endregion
		}

		public void ChangeAnimation(AnimationController controller, int nextIndex, int nextLoopFrame, int crossFadeFrame)
		{
			AnimationSet oldAnim = controller.GetTrackAnimationSet(0);
			AnimationSet newAnim = controller.GetAnimationSet(nextIndex);

			#region CrossFadeの時間計測用変数の準備
			timeCounter = 0;
			crossFadeTime = crossFadeFrame;
			#endregion

			#region 古いアニメーションを一つ後ろに回す
			// The old set was read from track 0 before track 0 is overwritten below.
			controller.SetTrackAnimationSet(1, oldAnim);	//後ろに回すのでtrackIndex1
			controller.SetTrackEnable(1, true);				//追加なのでEnable
			#endregion

			#region 新しいアニメーションの設定
			controller.SetTrackAnimationSet(0, newAnim);	//新しいアニメーションだからtrackIndex0
			controller.SetTrackEnable(0, true);				//追加なのでEnable
			controller.SetTrackPosition(0, 0);				//アニメーションの再生を最初にもどす
			// One period then spans nextLoopFrame units of advanceTime; for example, a period of 2
			// with nextLoopFrame 60 gives speed 1/30.
			controller.SetTrackSpeed(0, (float)newAnim.Period / nextLoopFrame);	//アニメーションのスピードを調整
			#endregion

			controller.AdvanceTime(0);		//0進めることで速度などが適用できるのだろうか( 'ｰ`)y-~~
		}
	}
}

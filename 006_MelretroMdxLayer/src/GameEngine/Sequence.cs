/*
 * Runs a stack of game sequences in which only the top one executes each call. RunSequence calls
 * Run on the top sequence, and a non-null result triggers Leave on it. The stack is then unwound
 * until some sequence lists the new type as a child; the new sequence then gets Focus and is
 * pushed above that one.
 */
using System;
using System.Collections.Generic;

namespace Melretro.MdxLayer.GameEngine
{
	/// <summary>
	/// シーケンスを定義する抽象クラスです。 
	/// </summary>
	public abstract class Sequence : IDisposable
	{
		/// <summary>
		/// シーケンスを更新して次のシーケンスを返します。
		/// </summary>
		/// <returns>次のシーケンスのインスタンスが返ります。現在のシーケンスを維持する場合は、nullを返します。</returns>
		protected abstract Sequence Run();
		/// <summary>
		///_childTypesフィールド変数で指定した型と照合し、次のシーケンス型があるならば、次のシーケンスをスタックの一番上に積みます。
		/// _childTypesフィールド変数で指定した型と照合し、次のシーケンス型がないならば、どこかの階層にあるならばその階層までスタックポインタを上げる。どこにもないならばnoReceivedSequenceCallbackを呼び出します。
		/// </summary>
		/// <param name="sequenceStack">シーケンスが入っているスタックを指定します。</param>
		/// <param name="noReceivedSequenceCallback">_childTypesフィールド変数で指定した型と照合して何も持っていなかった場合に呼び出されるイベントハンドラを登録できます。これはMessageBoxなどの呼び出しに適しています。nullは許容されます。</param>
		public static void RunSequence(Stack<Sequence> sequenceStack, EventHandler noReceivedSequenceCallback)
		{
			// The stack must be non-empty, since Stack.Peek throws InvalidOperationException on an
			// empty one; a null result leaves the stack untouched.
			var nextSequence = sequenceStack.Peek().Run();
			if (nextSequence != null)
			{
				// 次のシーケンスがあるならば、現在のシーケンスから離脱します。
				sequenceStack.Peek().Leave();
				bool isGood = false;
				// 現在のスタックポインタで再び実行する時に遷移すべきシーケンス型を持っているならば、isGoodをtrueにして帰ります。
				while (0 < sequenceStack.Count)
				{
					var children = sequenceStack.Peek().GetChildTypes();
					// The match is on exact type, so a subclass of a listed type is not accepted.
					for (int i = 0; i < children.Length; i++)
					{
						// 有効なシーケンス型を指し示している場合
						if (nextSequence.GetType().Equals(children[i]))
						{ isGood = true; break; }
					}
					// Popped sequences are disposed without Leave; if none accepts the type, the
					// stack ends empty.
					if (isGood) break;
					// 一つ前の階層のシーケンス型を参照する為に、スタックポインタを上げます。
					sequenceStack.Pop().Dispose();
				}
				// スタックポインタの何かしらの階層に、次に遷移すべきシーケンス型を持っていたならば、遷移の処理をする
				if (isGood)
				{
					nextSequence.Focus();
					sequenceStack.Push(nextSequence);
				}
				// 遷移先のシーケンスを指定していない場合は、noReceivedSequenceCallbackイベントを実行します。
				else
				{
					// The sender is the rejected next sequence, which is neither pushed nor
					// disposed here.
					if (noReceivedSequenceCallback != null)
					{ noReceivedSequenceCallback(nextSequence, EventArgs.Empty); }
				}
			}
		}
		/// <summary>
		/// アンマネージ・リソースを解放します。
		/// </summary>
		public virtual void Dispose() { }
		protected Type[] GetChildTypes() { return (Type[])childTypes.Clone(); }
		protected void SetChildTypes(Type[] childTypes) { this.childTypes = (Type[])childTypes.Clone(); }

		private Type[] childTypes;
		protected abstract void Focus();
		protected abstract void Leave();
		/// <summary>
		/// 初期化を行います。
		/// </summary>
		public Sequence()
		{
			childTypes = new Type[0];
		}
	}
}

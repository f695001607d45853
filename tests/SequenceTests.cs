/*
 * Checks Sequence.RunSequence using a stack of Step sequences whose Run returns whatever their
 * Next delegate supplies. Step records whether Focus, Leave and Dispose were called, and its
 * constructor passes the types it accepts as children to SetChildTypes. The single test drives one
 * stack through four calls in a row, so each step depends on the state left by the one before.
 */
using System;
using System.Collections.Generic;
using Melretro.MdxLayer.GameEngine;
using Xunit;

namespace Melretro.Tests
{
    public class SequenceTests
    {
        class Step : Sequence
        {
            public Func<Sequence> Next = () => null;
            public bool Focused, Left, Disposed;

            public Step(params Type[] children) { SetChildTypes(children); }
            protected override Sequence Run() { return Next(); }
            protected override void Focus() { Focused = true; }
            protected override void Leave() { Left = true; }
            public override void Dispose() { Disposed = true; }
        }

        class A : Step { public A() : base() { } }
        class B : Step { public B() : base() { } }

        [Fact]
        public void RunSequencePushesPopsAndCallsBack()
        {
            Step root = new Step(typeof(A), typeof(B));
            A a = new A();
            B b = new B();
            root.Next = () => a;
            Stack<Sequence> stack = new Stack<Sequence>();
            stack.Push(root);
            object unclaimed = null;
            EventHandler callback = (s, e) => unclaimed = s;

            // root returns a, whose type is among root's child types, so a is pushed above root;
            // root is left and a gains focus.
            Sequence.RunSequence(stack, callback);
            Assert.Equal(new Sequence[] { a, root }, stack.ToArray());
            Assert.True(root.Left && a.Focused);

            a.Next = () => b;
            // a returns b, which is not one of a's child types but is one of root's, so a is
            // popped and disposed, and b is pushed onto root.
            Sequence.RunSequence(stack, callback);
            Assert.Equal(new Sequence[] { b, root }, stack.ToArray());
            Assert.True(a.Disposed && b.Focused && !root.Disposed);

            // b's Next still returns null by default, so the stack stays as it is.
            Sequence.RunSequence(stack, callback);
            Assert.Equal(2, stack.Count);

            // No sequence on the stack accepts the stranger's type, so every sequence is popped
            // and disposed, and the callback receives the stranger as its sender.
            Step stranger = new Step();
            b.Next = () => stranger;
            Sequence.RunSequence(stack, callback);
            Assert.Empty(stack);
            Assert.True(b.Disposed && root.Disposed);
            Assert.Same(stranger, unclaimed);
        }
    }
}

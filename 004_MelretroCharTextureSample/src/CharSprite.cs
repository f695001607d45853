/*
 * Models one character sprite that falls and spins. The constructor fixes its texture container,
 * start position, angle and per-call speeds. Move advances it by one step. Draw renders it with
 * MdxGraph.DrawSprite.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using Melretro.MdxLayer;
using Melretro.MdxLayer.GameEngine;
using Melretro.MdxLayer.Extend;

namespace Melretro.CharTextureSample {
  class CharSprite {
    TextTextureContainer container;
    Vector3 position;
    float direction;
    float moveSpeed;
    float spinSpeed;

    public float X { get { return position.X; } }
    public float Y { get { return position.Y; } }

    public CharSprite(TextTextureContainer container, float x, float y, float direction, float moveSpeed, float spinSpeed) {
      this.container = container;
      this.position = new Vector3(x, y, 0);
      this.direction = direction;
      this.moveSpeed = moveSpeed;
      this.spinSpeed = spinSpeed;
    }
    
    /// <summary>
    /// Each call adds moveSpeed to Y and spinSpeed to the angle, so speed is per call: with
    /// moveSpeed 1.5, Y goes 0, 1.5, 3.0 over two calls.
    /// </summary>
    public void Move() {
      this.position.Y += this.moveSpeed;
      this.direction += this.spinSpeed;
    }

    public void Draw(Sprite sprite) {
      // Passes unit scale, an empty source rectangle and half the container's width and height,
      // for example (20, 20) for a 40 by 40 texture.
      MdxGraph.DrawSprite(sprite, this.container.Value, this.position, this.direction,
        new Vector2(1.0f, 1.0f), System.Drawing.Rectangle.Empty,
        new Vector2(this.container.Size.Width / 2.0f, this.container.Size.Height / 2.0f), System.Drawing.Color.White);
    }
  }
}

namespace Melretro.MdxLayer {
    using System;
    using System.Resources;
    using System.Drawing;
    using System.IO;

    using Microsoft.DirectX;
    using Microsoft.DirectX.Direct3D;

    using Vector = Microsoft.DirectX.Vector3;
    using Matrix = Microsoft.DirectX.Matrix;
    using Quaternion = Microsoft.DirectX.Quaternion;


    /// <summary>
    /// MDXを使ってグラフィック描画を行うためのクラスです。
    /// </summary>
    public static class MdxGraph {
        /// <summary>
        /// αブレンディング設定を行います。
        /// </summary>
        /// <param name="blendingMode">この引数で指定したモードを有効にします。</param>
        public static void ChangeAlphaBlendingMode(Device device, AlphaBlendingMode blendingMode) {
            // Only the SourceBlend and DestinationBlend factors are set here; AlphaBlendEnable is
            // left as it is, so the chosen mode shows only when the caller has enabled blending. A
            // value outside the three cases leaves both factors unchanged.
            switch (blendingMode) {
                case AlphaBlendingMode.Normal:
                    // Normal gives result = src × srcAlpha + dest × (1 − srcAlpha); with srcAlpha
                    // 0.25, a pure red source over pure blue gives 0.25 red plus 0.75 blue.
                    device.RenderState.SourceBlend = Blend.SourceAlpha;
                    device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
                    break;
                // Addition gives result = src × srcAlpha + dest, so the destination is never
                // darkened; a source channel of 0.5 at alpha 0.5 adds 0.25 to that channel, and
                // sums above 1 saturate.
                case AlphaBlendingMode.Addition:
                    device.RenderState.SourceBlend = Blend.SourceAlpha;
                    device.RenderState.DestinationBlend = Blend.One;
                    break;
                // Reverse gives result = src × (1 − destColor) per channel, with nothing kept from
                // the destination; a white source turns a destination channel of 0.25 into 0.75,
                // and a black source gives black.
                case AlphaBlendingMode.Reverse:
                    device.RenderState.SourceBlend = Blend.InvDestinationColor;
                    device.RenderState.DestinationBlend = Blend.Zero;
                    break;
            }
        }

        /// <summary>
        /// Sets the world transform once, then draws subset i with materials[i] and textures[i] for
        /// every index of materials. The textures array must be at least as long as materials; a
        /// null texture entry draws its subset with only the material color. Subset numbers and
        /// material indices are the same number, matching the parallel arrays LoadMesh returns.
        /// </summary>
        public static void DrawMesh(Device device, Mesh mesh, Material[] materials, Texture[] textures, Matrix world) {
            // ワールド座標の設定
            device.SetTransform(TransformType.World, world);
            // 描画
            for (int i = 0; i < materials.Length; i++) {
                // The material and texture must be set before DrawSubset, because the draw uses
                // whatever material and stage-0 texture are current on the device at that moment.
                device.Material = materials[i];
                device.SetTexture(0, textures[i]);
                mesh.DrawSubset(i);
            }
        }

        /// <summary>
        /// Builds a sphere of the given radius with 24 slices and 8 stacks for this call only, and
        /// draws it under the given world matrix in one diffuse color with no texture.
        /// </summary>
        public static void DrawSphere(Device device, Matrix world, float radius, Color color) {
            // ワールド座標の設定
            device.SetTransform(TransformType.World, world);

            // 描画
            Mesh mesh = Mesh.Sphere(device, radius, 24, 8);
            // Material is a struct, so new Material() leaves its ambient, specular and emissive
            // colors zeroed and only Diffuse carries the given color; how the sphere shades then
            // depends on the current lighting state.
            Material material = new Material();
            material.Diffuse = color;
            device.Material = material;
            // Unbinding stage 0 keeps a texture left from an earlier draw, such as one DrawMesh
            // set, from being applied to the sphere.
            device.SetTexture(0, null);
            mesh.DrawSubset(0);
            // The sphere is made for this one draw, so it is released right after it.
            mesh.Dispose();
        }

        /// <summary>
        /// Draws one source rectangle of image at position, using center as the pivot inside the
        /// rectangle. It sets a rotation of direction radians and a scale of scale, both about
        /// position, only when one differs from identity: a direction of 0.005 or a scale of 1.0005
        /// is under the 0.01 and 0.001 thresholds and draws with the sprite's existing transform.
        /// The sprite's Transform is read first and written back after the draw, so a transform the
        /// caller set survives this call.
        /// </summary>
        public static void DrawSprite(Sprite sprite, Texture image, Vector position, float direction, Vector2 scale, Rectangle srcRect, Vector2 center, Color color) {
            // 変換行列を退避
            Matrix savedMat = sprite.Transform;

            // 回転または拡大縮小が必要な場合のみ変換行列を設定
            if (0.01f <= Math.Abs(direction)
                || 0.001f <= Math.Abs(1 - scale.X)
                || 0.001f <= Math.Abs(1 - scale.Y)) // direction が 0 度または scale.X==1.0f かつ scale.Y==1.0f の場合は変換を行わないように
            {
                // 中心座標
                Vector2 positionV2 = new Vector2(position.X, position.Y);

                // 表示位置座標指定
                sprite.Transform = Matrix.Transformation2D(positionV2, 0, scale, positionV2, direction, Vector2.Empty);
            }

            // 描画
            sprite.Draw(image, srcRect, new Vector3(center.X, center.Y, 0), position, color);

            // 変換行列を復帰
            sprite.Transform = savedMat;
        }

        /// <summary>
        /// 原点を基準にした 3 次元直交座標系の各座標軸をワイヤーで描画します。
        /// </summary>
        /// <param name="lineLength">３座標軸のラインの長さを指定します。</param>
        public static void DrawXyzAxis(this Device device, Matrix world, float lineLength) {
            // ライティング状態を退避
            bool isLighting = device.RenderState.Lighting;

            // ライティングを無効に設定
            device.RenderState.Lighting = false;

            // ワールド座標の設定
            device.SetTransform(TransformType.World, world);

            // 座標軸のポインタを生成
            VertexBuffer buffer = new VertexBuffer(typeof(CustomVertex.PositionColored), 6, device, Usage.None, CustomVertex.PositionColored.Format, Pool.Managed);

            // バッファをロック
            using (GraphicsStream s = buffer.Lock(0, 0, LockFlags.None)) {

                // Three pairs of endpoints, each from the origin to lineLength along one axis,
                // form the three LineList primitives drawn below: red X, green Y, blue Z. The
                // third DrawPrimitives argument counts lines, so the 6 vertices give 3. The buffer
                // is created and disposed within this call.
                CustomVertex.PositionColored[] line = new CustomVertex.PositionColored[6] {
						            // X 
						            new CustomVertex.PositionColored(0.0f,       0.0f, 0.0f, Color.Red.ToArgb()),
						            new CustomVertex.PositionColored(lineLength, 0.0f, 0.0f, Color.Red.ToArgb()),
						            // Y 
						            new CustomVertex.PositionColored(0.0f, 0.0f,       0.0f, Color.Green.ToArgb()),
						            new CustomVertex.PositionColored(0.0f, lineLength, 0.0f, Color.Green.ToArgb()),
						            // Z
						            new CustomVertex.PositionColored(0.0f, 0.0f,       0.0f, Color.Blue.ToArgb()),
						            new CustomVertex.PositionColored(0.0f, 0.0f, lineLength, Color.Blue.ToArgb())
						        };

                // 座標軸の描画データを作成
                s.Write(line);
                // ロック解除
                buffer.Unlock();
            }

            // バッファをパイプラインに送信
            device.SetStreamSource(0, buffer, 0);

            // 座標軸の描画データをパイプラインに送信
            device.VertexFormat = CustomVertex.PositionColored.Format;

            // 座標軸描画
            device.DrawPrimitives(PrimitiveType.LineList, 0, 3 /* ポイントの数 */);

            // バッファを解放
            buffer.Dispose();

            // ライティング状態復帰
            device.RenderState.Lighting = isLighting;
        }

        /// <summary>
        /// 平面を X 軸を中心に何度でも回転できるような格好良いアレで描画します。
        /// </summary>
        /// <param name="device"></param>
        /// <param name="world"></param>
        /// <param name="lineLength">描画する平面の長さ。例えば lineLength を 150 と指定したら 300x300 の平面が原点を中心に描画されます。</param>
        /// <param name="lineNumber">平面内のライン本数。</param>
        public static void DrawXPlane(this Device device, Matrix world, float lineLength, int lineNumber, Color color) {
            // ライティング状態を退避
            bool isLighting = device.RenderState.Lighting;

            // ライティングを無効に設定
            device.RenderState.Lighting = false;

            // ワールド座標の設定
            device.SetTransform(TransformType.World, world);

            // Each call builds two fresh buffers and disposes both after drawing; DrawPlane draws
            // a grid kept from GetXPlane without rebuilding it. Each buffer holds lineNumber × 2 +
            // 1 lines, and that is the primitive count passed to DrawPrimitives, so lineNumber 3
            // gives 7 lines per buffer and 14 in all.
            VertexBuffer[] buffer = GetXPlane(device, lineNumber, lineLength, color);

            // バッファをパイプラインに送信
            device.SetStreamSource(0, buffer[0], 0);
            // 平面の描画データをパイプラインに送信
            device.VertexFormat = CustomVertex.PositionColored.Format;
            // 平面描画
            device.DrawPrimitives(PrimitiveType.LineList, 0, (lineNumber * 2 + 1) /* ポイントの数 */);
            // バッファを解放
            buffer[0].Dispose();

            // バッファをパイプラインに送信
            device.SetStreamSource(0, buffer[1], 0);
            // 平面の描画データをパイプラインに送信
            device.VertexFormat = CustomVertex.PositionColored.Format;
            // 平面描画
            device.DrawPrimitives(PrimitiveType.LineList, 0, (lineNumber * 2 + 1) /* ポイントの数 */);
            // バッファを解放
            buffer[1].Dispose();

            // ライティング状態復帰
            device.RenderState.Lighting = isLighting;
        }

        /// <summary>
        /// 平面を Y 軸を中心に何度でも回転できるような格好良いアレで描画します。
        /// </summary>
        public static void DrawYPlane(this Device device, Matrix world, float lineLength, int lineNumber, Color color) {
            // ライティング状態を退避
            bool isLighting = device.RenderState.Lighting;

            // ライティングを無効に設定
            device.RenderState.Lighting = false;

            // ワールド座標の設定
            device.SetTransform(TransformType.World, world);

            // Same two-buffer sequence as DrawXPlane, but GetYPlane lays the grid in the plane y =
            // 0.
            VertexBuffer[] buffer = GetYPlane(device, lineNumber, lineLength, color);

            // バッファをパイプラインに送信
            device.SetStreamSource(0, buffer[0], 0);
            // 平面の描画データをパイプラインに送信
            device.VertexFormat = CustomVertex.PositionColored.Format;
            // 平面描画
            device.DrawPrimitives(PrimitiveType.LineList, 0, (lineNumber * 2 + 1) /* ポイントの数 */);
            // バッファを解放
            buffer[0].Dispose();

            // バッファをパイプラインに送信
            device.SetStreamSource(0, buffer[1], 0);
            // 平面の描画データをパイプラインに送信
            device.VertexFormat = CustomVertex.PositionColored.Format;
            // 平面描画
            device.DrawPrimitives(PrimitiveType.LineList, 0, (lineNumber * 2 + 1) /* ポイントの数 */);
            // バッファを解放
            buffer[1].Dispose();

            // ライティング状態復帰
            device.RenderState.Lighting = isLighting;
        }

        /// <summary>
        /// 平面を Z 軸を中心に何度でも回転できるような格好良いアレで描画します。
        /// </summary>
        public static void DrawZPlane(this Device device, Matrix world, float lineLength, int lineNumber, Color color) {
            // ライティング状態を退避
            bool isLighting = device.RenderState.Lighting;

            // ライティングを無効に設定
            device.RenderState.Lighting = false;

            // ワールド座標の設定
            device.SetTransform(TransformType.World, world);

            // Same two-buffer sequence as DrawXPlane, but GetZPlane lays the grid in the plane z =
            // 0.
            VertexBuffer[] buffer = GetZPlane(device, lineNumber, lineLength, color);

            // バッファをパイプラインに送信
            device.SetStreamSource(0, buffer[0], 0);
            // 平面の描画データをパイプラインに送信
            device.VertexFormat = CustomVertex.PositionColored.Format;
            // 平面描画
            device.DrawPrimitives(PrimitiveType.LineList, 0, (lineNumber * 2 + 1) /* ポイントの数 */);
            // バッファを解放
            buffer[0].Dispose();

            // バッファをパイプラインに送信
            device.SetStreamSource(0, buffer[1], 0);
            // 平面の描画データをパイプラインに送信
            device.VertexFormat = CustomVertex.PositionColored.Format;
            // 平面描画
            device.DrawPrimitives(PrimitiveType.LineList, 0, (lineNumber * 2 + 1) /* ポイントの数 */);
            // バッファを解放
            buffer[1].Dispose();

            // ライティング状態復帰
            device.RenderState.Lighting = isLighting;
        }

        /// <summary>
        /// 事前に作成した平面を描画します。
        /// </summary>
        public static void DrawPlane(Device device, Matrix world, int lineNumber, VertexBuffer[] buffers) {
            // ライティング状態を退避
            bool isLighting = device.RenderState.Lighting;

            // ライティングを無効に設定
            device.RenderState.Lighting = false;

            // ワールド座標の設定
            device.SetTransform(TransformType.World, world);

            // バッファをパイプラインに送信
            device.SetStreamSource(0, buffers[0], 0);
            // 平面の描画データをパイプラインに送信
            device.VertexFormat = CustomVertex.PositionColored.Format;
            // 平面描画
            device.DrawPrimitives(PrimitiveType.LineList, 0, (lineNumber * 2 + 1) /* ポイントの数 */);

            // バッファをパイプラインに送信
            device.SetStreamSource(0, buffers[1], 0);
            // 平面の描画データをパイプラインに送信
            device.VertexFormat = CustomVertex.PositionColored.Format;
            // 平面描画
            device.DrawPrimitives(PrimitiveType.LineList, 0, (lineNumber * 2 + 1) /* ポイントの数 */);

            // ライティング状態復帰
            device.RenderState.Lighting = isLighting;
        }

        /// <summary>
        /// Returns a mesh whose vertex format includes normals, which lit drawing needs. If the
        /// format lacks them, the mesh is cloned into managed memory with the Normal flag added and
        /// its normals are computed. The input mesh is disposed in that case, so callers must use
        /// only the returned reference. If normals are already present, the same mesh object comes
        /// back unchanged.
        /// </summary>
        public static Mesh FixMesh(Device device, Mesh mesh) {
            // 頂点フォーマットに法線情報がない場合、メッシュをクローンして
            // 法線情報を加えた頂点フォーマットに変換する
            if ((mesh.VertexFormat & VertexFormats.Normal) == 0) {
                // Clone keeps the existing format bits and ORs in Normal, so positions, texture
                // coordinates and colors carry over; the new normal slots are filled by
                // ComputeNormals on the next line.
                Mesh resultMesh = mesh.Clone(MeshFlags.Managed, mesh.VertexFormat | VertexFormats.Normal, device);
                resultMesh.ComputeNormals();
                // With the original disposed here, the freshly loaded mesh in LoadMesh does not
                // stay allocated next to the clone that replaces it.
                mesh.Dispose();
                mesh = resultMesh;
            }

            return mesh;
        }

        /// <summary>
        /// The back buffer is written out as BMP in memory and read back in as a Bitmap. The result
        /// is a copy and does not track later frames; the surface and the stream are released.
        /// </summary>
        public static Bitmap GetBackBuffer(Device device) {
            // バックバッファのサーフェイスを取得
            using (Surface backBuffer = device.GetBackBuffer(0, 0, BackBufferType.Mono))
            // バックバッファのサーフェイスをビットマップに変換
            using (GraphicsStream stream = SurfaceLoader.SaveToStream(ImageFileFormat.Bmp, backBuffer))
            using (Bitmap bitmap = new Bitmap(stream)) {
                // A Bitmap built from a stream needs that stream for as long as the bitmap lives,
                // so it is copied into a new Bitmap before the using blocks dispose the stream and
                // the temporary bitmap.
                return new Bitmap(bitmap);
            }
        }

        /// <summary>
        /// X軸を基準とした平面の描画に必要なバッファを取得します。
        /// </summary>
        public static VertexBuffer[] GetXPlane(Device device, int lineNumber, float lineLength, Color color) {
            // 描画オブジェクトを生成
            VertexBuffer[] buffer = new VertexBuffer[2];

            // Buffer 0 of the x = 0 grid holds lineNumber × 2 + 1 line segments of two vertices
            // each; with lineNumber 3 that is 7 lines and 14 vertices.
            buffer[0] = new VertexBuffer(typeof(CustomVertex.PositionColored), (lineNumber * 2 + 1) * 2, device, Usage.None, CustomVertex.PositionColored.Format, Pool.Managed);
            // バッファをロック
            using (GraphicsStream s = buffer[0].Lock(0, 0, LockFlags.None)) {
                // The vertex array is filled in full and then written in one call while the buffer
                // is locked; its length equals the vertex count the buffer was created with.
                CustomVertex.PositionColored[] line = new CustomVertex.PositionColored[(lineNumber * 2 + 1) * 2];
                // Index i steps the fixed coordinate from lineLength down to -lineLength in steps
                // of lineLength / lineNumber, computed in float. With lineLength 150 and
                // lineNumber 3, the y values are 150, 100, 50, 0, -50, -100, -150.
                for (int i = 0; i < lineNumber * 2 + 1; i++) {
                    // X
                    line[i * 2] = new CustomVertex.PositionColored(0.0f, lineLength - (i * lineLength / lineNumber), -lineLength, color.ToArgb());
                    // Each line in this buffer runs along Z from -lineLength to lineLength at one
                    // y, so the set spans a square of side 2 × lineLength centered on the origin;
                    // lineLength 150 gives 300 × 300.
                    line[i * 2 + 1] = new CustomVertex.PositionColored(0.0f, lineLength - (i * lineLength / lineNumber), lineLength, color.ToArgb());
                }
                // 座標軸の描画データを作成
                s.Write(line);
                // ロック解除
                buffer[0].Unlock();
            }


            // Buffer 1 holds the crossing lines, so the two buffers together form a square grid
            // rather than parallel stripes.
            buffer[1] = new VertexBuffer(typeof(CustomVertex.PositionColored), (lineNumber * 2 + 1) * 2, device, Usage.None, CustomVertex.PositionColored.Format, Pool.Managed);
            // バッファをロック
            using (GraphicsStream s = buffer[1].Lock(0, 0, LockFlags.None)) {
                CustomVertex.PositionColored[] line = new CustomVertex.PositionColored[(lineNumber * 2 + 1) * 2];
                // Here z is the stepped coordinate, and each line runs along Y from -lineLength to
                // lineLength; with lineNumber 3 and lineLength 150 the z positions match the seven
                // y positions above.
                for (int i = 0; i < lineNumber * 2 + 1; i++) {
                    // X
                    line[i * 2] = new CustomVertex.PositionColored(0.0f, -lineLength, lineLength - (i * lineLength / lineNumber), color.ToArgb());
                    line[i * 2 + 1] = new CustomVertex.PositionColored(0.0f, lineLength, lineLength - (i * lineLength / lineNumber), color.ToArgb());
                }
                // 座標軸の描画データを作成
                s.Write(line);
                // ロック解除
                buffer[1].Unlock();
            }

            // The caller owns both buffers. DrawXPlane disposes them after one draw, while
            // DrawPlane leaves them for reuse.
            return buffer;
        }

        /// <summary>
        /// Y軸を基準とした平面の描画に必要なバッファを取得します。
        /// </summary>
        public static VertexBuffer[] GetYPlane(Device device, int lineNumber, float lineLength, Color color) {
            // 描画オブジェクトを生成
            VertexBuffer[] buffer = new VertexBuffer[2];

            // Same layout as GetXPlane but in the plane y = 0. Buffer 0 holds lines along Z at
            // stepped x positions, and buffer 1 holds lines along X at stepped z positions.
            buffer[0] = new VertexBuffer(typeof(CustomVertex.PositionColored), (lineNumber * 2 + 1) * 2, device, Usage.None, CustomVertex.PositionColored.Format, Pool.Managed);
            // バッファをロック
            using (GraphicsStream s = buffer[0].Lock(0, 0, LockFlags.None)) {
                CustomVertex.PositionColored[] line = new CustomVertex.PositionColored[(lineNumber * 2 + 1) * 2];
                // With lineLength 10 and lineNumber 2, i runs 0 to 4 and x takes 10, 5, 0, -5,
                // -10, giving five lines from z = -10 to z = 10.
                for (int i = 0; i < lineNumber * 2 + 1; i++) {
                    // X
                    line[i * 2] = new CustomVertex.PositionColored(lineLength - (i * lineLength / lineNumber), 0.0f, -lineLength, color.ToArgb());
                    line[i * 2 + 1] = new CustomVertex.PositionColored(lineLength - (i * lineLength / lineNumber), 0.0f, lineLength, color.ToArgb());
                }
                // 座標軸の描画データを作成
                s.Write(line);
                // ロック解除
                buffer[0].Unlock();
            }


            // The crossing set reuses the same stepped values for z, with each line spanning x
            // from -lineLength to lineLength.
            buffer[1] = new VertexBuffer(typeof(CustomVertex.PositionColored), (lineNumber * 2 + 1) * 2, device, Usage.None, CustomVertex.PositionColored.Format, Pool.Managed);
            // バッファをロック
            using (GraphicsStream s = buffer[1].Lock(0, 0, LockFlags.None)) {
                CustomVertex.PositionColored[] line = new CustomVertex.PositionColored[(lineNumber * 2 + 1) * 2];
                for (int i = 0; i < lineNumber * 2 + 1; i++) {
                    // X
                    line[i * 2] = new CustomVertex.PositionColored(-lineLength, 0.0f, lineLength - (i * lineLength / lineNumber), color.ToArgb());
                    line[i * 2 + 1] = new CustomVertex.PositionColored(lineLength, 0.0f, lineLength - (i * lineLength / lineNumber), color.ToArgb());
                }
                // 座標軸の描画データを作成
                s.Write(line);
                // ロック解除
                buffer[1].Unlock();
            }

            // Both buffers are returned undisposed, and the caller is responsible for them.
            return buffer;
        }

        /// <summary>
        /// Z軸を基準とした平面の描画に必要なバッファを取得します。
        /// </summary>
        public static VertexBuffer[] GetZPlane(Device device, int lineNumber, float lineLength, Color color) {
            // 描画オブジェクトを生成
            VertexBuffer[] buffer = new VertexBuffer[2];

            // Same layout as GetXPlane but in the plane z = 0. Buffer 0 holds lines along X at
            // stepped y positions, and buffer 1 holds lines along Y at stepped x positions.
            buffer[0] = new VertexBuffer(typeof(CustomVertex.PositionColored), (lineNumber * 2 + 1) * 2, device, Usage.None, CustomVertex.PositionColored.Format, Pool.Managed);
            // バッファをロック
            using (GraphicsStream s = buffer[0].Lock(0, 0, LockFlags.None)) {
                CustomVertex.PositionColored[] line = new CustomVertex.PositionColored[(lineNumber * 2 + 1) * 2];
                // With lineLength 1 and lineNumber 4, the step is 0.25, so y takes 1, 0.75, 0.5,
                // 0.25, 0, -0.25, -0.5, -0.75, -1 across nine lines.
                for (int i = 0; i < lineNumber * 2 + 1; i++) {
                    // X
                    line[i * 2] = new CustomVertex.PositionColored(-lineLength, lineLength - (i * lineLength / lineNumber), 0.0f, color.ToArgb());
                    line[i * 2 + 1] = new CustomVertex.PositionColored(lineLength, lineLength - (i * lineLength / lineNumber), 0.0f, color.ToArgb());
                }
                // 座標軸の描画データを作成
                s.Write(line);
                // ロック解除
                buffer[0].Unlock();
            }


            // The crossing lines use the same stepped values for x, each spanning y from
            // -lineLength to lineLength.
            buffer[1] = new VertexBuffer(typeof(CustomVertex.PositionColored), (lineNumber * 2 + 1) * 2, device, Usage.None, CustomVertex.PositionColored.Format, Pool.Managed);
            // バッファをロック
            using (GraphicsStream s = buffer[1].Lock(0, 0, LockFlags.None)) {
                CustomVertex.PositionColored[] line = new CustomVertex.PositionColored[(lineNumber * 2 + 1) * 2];
                for (int i = 0; i < lineNumber * 2 + 1; i++) {
                    // X
                    line[i * 2] = new CustomVertex.PositionColored(lineLength - (i * lineLength / lineNumber), -lineLength, 0.0f, color.ToArgb());
                    line[i * 2 + 1] = new CustomVertex.PositionColored(lineLength - (i * lineLength / lineNumber), lineLength, 0.0f, color.ToArgb());
                }
                // 座標軸の描画データを作成
                s.Write(line);
                // ロック解除
                buffer[1].Unlock();
            }

            // Both buffers go to the caller, which disposes them as DrawZPlane does, or keeps them
            // for DrawPlane.
            return buffer;
        }

        /// <summary>
        /// Loads a mesh, makes sure it has normals, and loads one texture per material. The
        /// materials and textures come back through the out parameters as arrays of the same
        /// length, ready to be paired by index when drawing.
        /// </summary>
        public static Mesh LoadMesh(Device device, string filePath, ResourceManager manager, out ExtendedMaterial[] materials, out Texture[] textures) {
            Mesh mesh = null;
            // 明示的に外部ファイル化されていればファイルから読み込む
            if (File.Exists(filePath) || manager == null) {
                // A file on disk takes priority: when filePath exists, or when no ResourceManager
                // is given, the mesh is read from the path. With manager null and no file,
                // Mesh.FromFile is still tried and its failure reaches the caller.
                mesh = Mesh.FromFile(filePath, MeshFlags.Managed, device, out materials);
            }
            else {
                // Otherwise filePath and manager go to CommonUtilities.GetStreamFromManager, and
                // the mesh is read from the stream it returns.
                mesh = Mesh.FromStream(CommonUtilities.GetStreamFromManager(filePath, manager), MeshFlags.Managed, device, out materials);
            }
            mesh = FixMesh(device, mesh);
            // Textures follow the same file-or-resource rule as the mesh, with each material's
            // TextureFilename used as the path.
            textures = LoadTexturesFromMaterials(device, manager, materials);
            return mesh;
        }

        /// <summary>
        /// Loads one texture by the rule LoadMesh uses: from filePath when that file exists or
        /// manager is null, otherwise from the stream GetStreamFromManager returns for filePath and
        /// manager.
        /// </summary>
        public static Texture LoadTexture(Device device, string filePath, ResourceManager manager) {
            // 明示的に外部ファイル化されていればファイルから読み込む
            if (File.Exists(filePath) || manager == null) {
                return TextureLoader.FromFile(device, filePath);
            } else {
                // 外部化されておらず、リソースからの読み込みを許可しているならリソースから読み込む
                return TextureLoader.FromStream(device, CommonUtilities.GetStreamFromManager(filePath, manager));
            }
        }

        /// <summary>
        /// Builds a texture array the same length as materials. Entries whose TextureFilename is
        /// null or empty stay null, and DrawMesh then draws that subset untextured. For three
        /// materials where only the second names a texture, the result is { null, texture, null }.
        /// </summary>
        public static Texture[] LoadTexturesFromMaterials(Device device, ResourceManager manager, ExtendedMaterial[] materials) {
            Texture[] textures = new Texture[materials.Length];
            for (int i = 0; i < materials.Length; i++) {
                if (materials[i].TextureFilename != null && materials[i].TextureFilename != string.Empty) {
                    textures[i] = LoadTexture(device, materials[i].TextureFilename, manager);
                }
            }
            return textures;
        }

        /// <summary>
        /// MDXグラフ用のグラフィックデバイスを新規生成します。
        /// </summary>
        public static Device NewGraphDevice(int adapter, System.Windows.Forms.Control focusWindow, Size backbufferSize, bool windowed, bool forceSoftwareVertexProcessing, bool immediateFlag) {
            // default behavior
            CreateFlags flag = CreateFlags.SoftwareVertexProcessing;
            // Vertex processing defaults to software. It switches to hardware only when the
            // adapter's caps report hardware transform and lighting and at least 4 vertex blend
            // matrices, and the caller has not forced software. The caps are read for the hardware
            // device type, the same type the device is created with below.
            Caps devcaps = Manager.GetDeviceCaps(adapter, DeviceType.Hardware);
            if (devcaps.DeviceCaps.SupportsHardwareTransformAndLight
                && devcaps.MaxVertexBlendMatrices >= 4
                && !forceSoftwareVertexProcessing) {
                // No pure device is requested: the draw helpers and resetDevice read render
                // states, lights and transforms back, which a pure device cannot return.
                flag = CreateFlags.HardwareVertexProcessing;
            }

            // The present parameters ask for an automatic 16-bit depth buffer, one back buffer of
            // the requested size, no multisampling and Discard swapping, under which the back
            // buffer's contents are undefined after each Present.
            PresentParameters pp = new PresentParameters();
            pp.AutoDepthStencilFormat = DepthFormat.D16;
            pp.BackBufferCount = 1;
            pp.BackBufferHeight = backbufferSize.Height;
            pp.BackBufferWidth = backbufferSize.Width;
            pp.DeviceWindow = focusWindow;
            pp.EnableAutoDepthStencil = true;
            pp.ForceNoMultiThreadedFlag = true;
            pp.MultiSample = MultiSampleType.None;
            pp.MultiSampleQuality = 0;
            // With immediateFlag true, frames are presented without waiting for vertical sync;
            // false uses the default interval, which waits for it. TogglePresentationInterval
            // applies the same mapping to an existing device.
            pp.PresentationInterval = (immediateFlag) ? PresentInterval.Immediate : PresentInterval.Default;
            pp.PresentFlag = PresentFlag.None;
            pp.SwapEffect = SwapEffect.Discard;

            // setupPP fills the mode-dependent fields, the back buffer format, the refresh rate
            // and Windowed, which the assignments above leave unset.
            setupPP(pp, windowed, adapter);

            // With no focus window, the device is created with a null control and pp.DeviceWindow
            // is null too; otherwise the control's window handle is passed.
            if (focusWindow == null) {
                return new Device(adapter, DeviceType.Hardware, (System.Windows.Forms.Control)null, flag, pp);
            } else {
                return new Device(adapter, DeviceType.Hardware, focusWindow.Handle, flag, pp);
            }
        }

        /// <summary>
        /// デバイスの消失・復帰に対応します。 (Reset も行います)
        /// </summary>
        public static void RecoveryLostedDevice(Device device) {
            // Blocks the caller until the device is usable again, has been reset, or an unexpected
            // result code ends the attempt.
            int coopResult = 0;
            // Only DeviceLost repeats the loop. A device that reports no problem exits at once;
            // DeviceNotReset is reset with its current present parameters and returns. Any other
            // code shows a message box and returns without a reset.
            for (;;) {
                if (device.CheckCooperativeLevel(out coopResult)) {
                    // deviceLost も deviceNotReset も発生しないとき
                    break;
                } else {
                    switch ((ResultCode)coopResult) {
                        // デバイスが消失していて、まだ復元できないとき
                        case ResultCode.DeviceLost:
                            // Each DeviceLost pass waits 100 ms and then pumps window messages, so
                            // the window can be reactivated while this loop keeps the thread busy.
                            System.Threading.Thread.Sleep(100);
                            System.Windows.Forms.Application.DoEvents();
                            break;
                        // デバイスが復元可能であるとき
                        case ResultCode.DeviceNotReset:
                            // The reset goes through resetDevice, so render states, lights, and
                            // the view and projection transforms come back after it.
                            resetDevice(device, device.PresentationParameters);
                            return;
                        // ここには来てはいけないはず……。
                        default:
                            // The method's own name, taken through reflection, becomes the message
                            // box caption.
                            string procName = System.Reflection.MethodBase.GetCurrentMethod().Name;
                            System.Windows.Forms.MessageBox.Show("Direct3Dデバイス消失からの復旧に失敗しました。", procName);
                            return;
                    }
                }
            }
        }

        /// <summary>
        /// デバイスのウィンドウモードを切り替えます。
        /// </summary>
        /// <param name="windowed">ウィンドウモードにする場合は true を指定して下さい。</param>
        public static void ToggleWindowed(Device device, bool windowed, Size clientSize) {
            // プレゼンテーションパラメータを取得
            PresentParameters pp = device.PresentationParameters;

            // ウィンドウモードの設定を反映
            setupPP(pp, windowed, device.CreationParameters.AdapterOrdinal);

            // デバイスをリセット
            resetDevice(device, pp);

            // ウィンドウモードなら、ウィンドウの設定とリサイズを行う
            if (pp.Windowed) {
                // Form.FromHandle gives null when the focus window handle belongs to no control in
                // this process, and the as cast gives null for a control that is not a Form; in
                // either case the window is left untouched.
                System.Windows.Forms.Form focusWindow = System.Windows.Forms.Form.FromHandle(device.CreationParameters.FocusWindowHandle) as System.Windows.Forms.Form;
                if (focusWindow != null) {
                    // フルスクリーンじゃないならウィンドウは最前面にあってはいけない
                    focusWindow.TopMost = false;
                    // フルスクリーンじゃないならウィンドウサイズは固定
                    focusWindow.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
                    // 目的のクライアントサイズに変更
                    focusWindow.ClientSize = clientSize;
                }
            }
        }

        /// <summary>
        /// デバイスのプレゼンテーションインターバルを、VSync の有無によるものへ切り替えます。
        /// </summary>
        /// <param name="immidiatateFlag">IMMIDIATE を使用したいなら true、VSync に同期したいなら false を指定して下さい。</param>
        public static void TogglePresentationInterval(Device device, bool immidiatateFlag) {
            // Only the interval of the device's current present parameters changes, and the device
            // is reset with them, because a new interval takes effect only through a Reset.
            PresentParameters pp = device.PresentationParameters;
            pp.PresentationInterval = immidiatateFlag ? PresentInterval.Immediate : PresentInterval.Default;
            resetDevice(device, pp);
        }

        //-----private
        private static void setupPP(PresentParameters pp, bool windowed, int adapter) {
            // Windowed mode uses back buffer format Unknown, which lets Direct3D match the current
            // display format, and refresh rate 0, since a windowed device cannot set its own rate.
            if (windowed) {
                pp.BackBufferFormat = Format.Unknown;
                pp.FullScreenRefreshRateInHz = 0;
                pp.Windowed = true;
            } else {
                // Full screen starts from 16-bit R5G6B5 and moves to a 32-bit format only if the
                // adapter accepts an X8R8G8B8 display with an A8R8G8B8 back buffer in full-screen
                // mode.
                Format format = Format.R5G6B5; // 16bit
                int qualityLevels = 0;
                // 32bit
                if (Manager.CheckDeviceType(adapter, DeviceType.Hardware,
                        Format.X8R8G8B8, Format.A8R8G8B8, false, out qualityLevels)) {
                    // The out value chooses between the 32-bit formats: 0 picks A8R8G8B8, and any
                    // other value picks X8R8G8B8.
                    format = (qualityLevels == 0) ? Format.A8R8G8B8 : Format.X8R8G8B8;
                }
                pp.BackBufferFormat = format;
                // Full screen asks for a fixed 60 Hz refresh rate whatever format was chosen.
                pp.FullScreenRefreshRateInHz = 60;
                pp.Windowed = false;
            }
        }

        /// <summary>
        /// Device.Reset returns render states, lights and transforms to their defaults, so they are
        /// captured before the reset and written back after it.
        /// </summary>
        private static void resetDevice(Device device, PresentParameters pp) {
            // renderStateを退避
            RenderStateSaver saver = new RenderStateSaver();
            // Save must run before the lights are switched off below; otherwise every saved enable
            // flag would be false, and Load would leave every light off.
            saver.Save(device);
            // ライトを全て解除
            for (int i = 0; i < device.Lights.Count; i++) {
                // Every light in the device's collection is switched off before the reset; Load
                // later restores each one's saved enable flag.
                device.Lights[i].Enabled = false;
            }

            // 転送する情報をリセット
            device.Reset(pp);

            // renderStateを復帰
            saver.Load(device);
        }

        /// <summary>
        /// Holds a snapshot of one device: 107 render-state values in fields p01 to pA7, each light
        /// with its enable flag, and the projection and view transforms. Save and Load walk the
        /// same list in the same order, so a state added later needs a field and a matching line in
        /// both methods. Load needs a prior Save, since lights is null until then.
        /// </summary>
        class RenderStateSaver {
            /// <summary>
            /// Fields p01 to pA7 are numbered in the order Save reads them, not named after states;
            /// Save shows the mapping, for example p01 is AdaptiveTessellateW and pA7 is
            /// ZBufferWriteEnable.
            /// </summary>
            float p01;
            float p02;
            float p03;
            float p04;
            bool p05;
            BlendOperation p06;
            Blend p07;
            Compare p08;
            Blend p09;
            bool p10;
            Color p11;
            Int32 p12;
            ColorSource p13;
            bool p14;
            Color p15;
            Int32 p16;
            BlendOperation p17;
            bool p18;
            bool p19;
            ColorWriteEnable p20;
            ColorWriteEnable p21;
            ColorWriteEnable p22;
            ColorWriteEnable p23;
            StencilOperation p24;
            Compare p25;
            StencilOperation p26;
            StencilOperation p27;
            Cull p28;
            bool p29;
            float p30;
            Blend p31;
            ColorSource p32;
            bool p33;
            ColorSource p34;
            bool p35;
            FillMode p36;
            Color p37;
            Int32 p38;
            float p39;
            bool p40;
            float p41;
            float p42;
            FogMode p43;
            FogMode p44;
            bool p45;
            bool p46;
            bool p47;
            bool p48;
            float p49;
            float p50;
            bool p51;
            Int32 p52;
            DegreeType p53;
            bool p54;
            PatchEdge p55;
            float p56;
            float p57;
            float p58;
            bool p59;
            float p60;
            float p61;
            float p62;
            bool p63;
            DegreeType p64;
            bool p65;
            Int32 p66;
            Int32 p67;
            bool p68;
            bool p69;
            ShadeMode p70;
            float p71;
            Blend p72;
            bool p73;
            ColorSource p74;
            bool p75;
            bool p76;
            StencilOperation p77;
            Compare p78;
            Int32 p79;
            StencilOperation p80;
            Int32 p81;
            StencilOperation p82;
            Int32 p83;
            float p84;
            bool p85;
            bool p86;
            VertexBlend p87;
            WrapCoordinates p88;
            WrapCoordinates p89;
            WrapCoordinates p90;
            WrapCoordinates p91;
            WrapCoordinates p92;
            WrapCoordinates p93;
            WrapCoordinates p94;
            WrapCoordinates p95;
            WrapCoordinates p96;
            WrapCoordinates p97;
            WrapCoordinates p98;
            WrapCoordinates p99;
            WrapCoordinates pA0;
            WrapCoordinates pA1;
            WrapCoordinates pA2;
            WrapCoordinates pA3;
            WrapCoordinates pA4;
            bool pA5;
            Compare pA6;
            bool pA7;
            /// <summary>
            /// Each entry is a new Light filled by FromLight from the device light at the same
            /// index when Save ran.
            /// </summary>
            Light[] lights;
            /// <summary>
            /// Enable flags are stored apart from the lights and read from the device at Save time,
            /// so the switching off that follows in resetDevice does not reach them.
            /// </summary>
            bool[] lightEnableds;
            /// <summary>
            /// Projection transform at Save time. The world transform is not part of the snapshot;
            /// each draw helper here sets it before drawing.
            /// </summary>
            private Matrix p;
            /// <summary>
            /// View transform at Save time, restored by Load together with the projection.
            /// </summary>
            private Matrix v;

            /// <summary>
            /// Nothing is captured until Save is called.
            /// </summary>
            public RenderStateSaver() { }

            /// <summary>
            /// Reads every render state into its field, sizes the light arrays to the device's
            /// current light count and fills them, and then reads projection and view. A second
            /// call overwrites the whole snapshot.
            /// </summary>
            public void Save(Device device) {
                this.p01 = device.RenderState.AdaptiveTessellateW;
                this.p02 = device.RenderState.AdaptiveTessellateX;
                this.p03 = device.RenderState.AdaptiveTessellateY;
                this.p04 = device.RenderState.AdaptiveTessellateZ;
                this.p05 = device.RenderState.AlphaBlendEnable;
                this.p06 = device.RenderState.AlphaBlendOperation;
                this.p07 = device.RenderState.AlphaDestinationBlend;
                this.p08 = device.RenderState.AlphaFunction;
                this.p09 = device.RenderState.AlphaSourceBlend;
                this.p10 = device.RenderState.AlphaTestEnable;
                this.p11 = device.RenderState.Ambient;
                this.p12 = device.RenderState.AmbientColor;
                this.p13 = device.RenderState.AmbientMaterialSource;
                this.p14 = device.RenderState.AntiAliasedLineEnable;
                this.p15 = device.RenderState.BlendFactor;
                this.p16 = device.RenderState.BlendFactorColor;
                this.p17 = device.RenderState.BlendOperation;
                this.p18 = device.RenderState.Clipping;
                this.p19 = device.RenderState.ColorVertex;
                this.p20 = device.RenderState.ColorWriteEnable;
                this.p21 = device.RenderState.ColorWriteEnable1;
                this.p22 = device.RenderState.ColorWriteEnable2;
                this.p23 = device.RenderState.ColorWriteEnable3;
                this.p24 = device.RenderState.CounterClockwiseStencilFail;
                this.p25 = device.RenderState.CounterClockwiseStencilFunction;
                this.p26 = device.RenderState.CounterClockwiseStencilPass;
                this.p27 = device.RenderState.CounterClockwiseStencilZBufferFail;
                this.p28 = device.RenderState.CullMode;
                this.p29 = device.RenderState.DebugMonitorTokenEnabled;
                this.p30 = device.RenderState.DepthBias;
                this.p31 = device.RenderState.DestinationBlend;
                this.p32 = device.RenderState.DiffuseMaterialSource;
                this.p33 = device.RenderState.DitherEnable;
                this.p34 = device.RenderState.EmissiveMaterialSource;
                this.p35 = device.RenderState.EnableAdaptiveTessellation;
                this.p36 = device.RenderState.FillMode;
                this.p37 = device.RenderState.FogColor;
                this.p38 = device.RenderState.FogColorValue;
                this.p39 = device.RenderState.FogDensity;
                this.p40 = device.RenderState.FogEnable;
                this.p41 = device.RenderState.FogEnd;
                this.p42 = device.RenderState.FogStart;
                this.p43 = device.RenderState.FogTableMode;
                this.p44 = device.RenderState.FogVertexMode;
                this.p45 = device.RenderState.IndexedVertexBlendEnable;
                this.p46 = device.RenderState.LastPixel;
                this.p47 = device.RenderState.Lighting;
                this.p48 = device.RenderState.LocalViewer;
                this.p49 = device.RenderState.MaxTessellationLevel;
                this.p50 = device.RenderState.MinTessellationLevel;
                this.p51 = device.RenderState.MultiSampleAntiAlias;
                this.p52 = device.RenderState.MultiSampleMask;
                this.p53 = device.RenderState.NormalDegree;
                this.p54 = device.RenderState.NormalizeNormals;
                this.p55 = device.RenderState.PatchEdgeStyle;
                this.p56 = device.RenderState.PointScaleA;
                this.p57 = device.RenderState.PointScaleB;
                this.p58 = device.RenderState.PointScaleC;
                this.p59 = device.RenderState.PointScaleEnable;
                this.p60 = device.RenderState.PointSize;
                this.p61 = device.RenderState.PointSizeMax;
                this.p62 = device.RenderState.PointSizeMin;
                this.p63 = device.RenderState.PointSpriteEnable;
                this.p64 = device.RenderState.PositionDegree;
                this.p65 = device.RenderState.RangeFogEnable;
                this.p66 = device.RenderState.ReferenceAlpha;
                this.p67 = device.RenderState.ReferenceStencil;
                this.p68 = device.RenderState.ScissorTestEnable;
                this.p69 = device.RenderState.SeparateAlphaBlendEnabled;
                this.p70 = device.RenderState.ShadeMode;
                this.p71 = device.RenderState.SlopeScaleDepthBias;
                this.p72 = device.RenderState.SourceBlend;
                this.p73 = device.RenderState.SpecularEnable;
                this.p74 = device.RenderState.SpecularMaterialSource;
                this.p75 = device.RenderState.SrgbWriteEnable;
                this.p76 = device.RenderState.StencilEnable;
                this.p77 = device.RenderState.StencilFail;
                this.p78 = device.RenderState.StencilFunction;
                this.p79 = device.RenderState.StencilMask;
                this.p80 = device.RenderState.StencilPass;
                this.p81 = device.RenderState.StencilWriteMask;
                this.p82 = device.RenderState.StencilZBufferFail;
                this.p83 = device.RenderState.TextureFactor;
                this.p84 = device.RenderState.TweenFactor;
                this.p85 = device.RenderState.TwoSidedStencilMode;
                this.p86 = device.RenderState.UseWBuffer;
                this.p87 = device.RenderState.VertexBlend;
                this.p88 = device.RenderState.Wrap0;
                this.p89 = device.RenderState.Wrap1;
                this.p90 = device.RenderState.Wrap10;
                this.p91 = device.RenderState.Wrap11;
                this.p92 = device.RenderState.Wrap12;
                this.p93 = device.RenderState.Wrap13;
                this.p94 = device.RenderState.Wrap14;
                this.p95 = device.RenderState.Wrap14;
                this.p96 = device.RenderState.Wrap15;
                this.p97 = device.RenderState.Wrap2;
                this.p98 = device.RenderState.Wrap3;
                this.p99 = device.RenderState.Wrap4;
                this.pA0 = device.RenderState.Wrap5;
                this.pA1 = device.RenderState.Wrap6;
                this.pA2 = device.RenderState.Wrap7;
                this.pA3 = device.RenderState.Wrap8;
                this.pA4 = device.RenderState.Wrap9;
                this.pA5 = device.RenderState.ZBufferEnable;
                this.pA6 = device.RenderState.ZBufferFunction;
                this.pA7 = device.RenderState.ZBufferWriteEnable;
                // The arrays are sized to the light count at Save time, and Load loops over this
                // same length, indexing device.Lights with the indices that existed when saving.
                lights = new Light[device.Lights.Count];
                lightEnableds = new bool[device.Lights.Count];
                for (int i = 0; i < lights.Length; i++) {
                    lights[i] = new Light();
                    lights[i].FromLight(device.Lights[i]);
                    lightEnableds[i] = device.Lights[i].Enabled;
                }
                p = device.Transform.Projection;
                v = device.Transform.View;
            }

            /// <summary>
            /// Writes the snapshot back in the order Save read it. Each saved light is then pushed
            /// back to the device, followed by projection and view.
            /// </summary>
            public void Load(Device device) {
                device.RenderState.AdaptiveTessellateW = this.p01;
                device.RenderState.AdaptiveTessellateX = this.p02;
                device.RenderState.AdaptiveTessellateY = this.p03;
                device.RenderState.AdaptiveTessellateZ = this.p04;
                device.RenderState.AlphaBlendEnable = this.p05;
                device.RenderState.AlphaBlendOperation = this.p06;
                device.RenderState.AlphaDestinationBlend = this.p07;
                device.RenderState.AlphaFunction = this.p08;
                device.RenderState.AlphaSourceBlend = this.p09;
                device.RenderState.AlphaTestEnable = this.p10;
                device.RenderState.Ambient = this.p11;
                device.RenderState.AmbientColor = this.p12;
                device.RenderState.AmbientMaterialSource = this.p13;
                device.RenderState.AntiAliasedLineEnable = this.p14;
                device.RenderState.BlendFactor = this.p15;
                device.RenderState.BlendFactorColor = this.p16;
                device.RenderState.BlendOperation = this.p17;
                device.RenderState.Clipping = this.p18;
                device.RenderState.ColorVertex = this.p19;
                device.RenderState.ColorWriteEnable = this.p20;
                device.RenderState.ColorWriteEnable1 = this.p21;
                device.RenderState.ColorWriteEnable2 = this.p22;
                device.RenderState.ColorWriteEnable3 = this.p23;
                device.RenderState.CounterClockwiseStencilFail = this.p24;
                device.RenderState.CounterClockwiseStencilFunction = this.p25;
                device.RenderState.CounterClockwiseStencilPass = this.p26;
                device.RenderState.CounterClockwiseStencilZBufferFail = this.p27;
                device.RenderState.CullMode = this.p28;
                device.RenderState.DebugMonitorTokenEnabled = this.p29;
                device.RenderState.DepthBias = this.p30;
                device.RenderState.DestinationBlend = this.p31;
                device.RenderState.DiffuseMaterialSource = this.p32;
                device.RenderState.DitherEnable = this.p33;
                device.RenderState.EmissiveMaterialSource = this.p34;
                device.RenderState.EnableAdaptiveTessellation = this.p35;
                device.RenderState.FillMode = this.p36;
                device.RenderState.FogColor = this.p37;
                device.RenderState.FogColorValue = this.p38;
                device.RenderState.FogDensity = this.p39;
                device.RenderState.FogEnable = this.p40;
                device.RenderState.FogEnd = this.p41;
                device.RenderState.FogStart = this.p42;
                device.RenderState.FogTableMode = this.p43;
                device.RenderState.FogVertexMode = this.p44;
                device.RenderState.IndexedVertexBlendEnable = this.p45;
                device.RenderState.LastPixel = this.p46;
                device.RenderState.Lighting = this.p47;
                device.RenderState.LocalViewer = this.p48;
                device.RenderState.MaxTessellationLevel = this.p49;
                device.RenderState.MinTessellationLevel = this.p50;
                device.RenderState.MultiSampleAntiAlias = this.p51;
                device.RenderState.MultiSampleMask = this.p52;
                device.RenderState.NormalDegree = this.p53;
                device.RenderState.NormalizeNormals = this.p54;
                device.RenderState.PatchEdgeStyle = this.p55;
                device.RenderState.PointScaleA = this.p56;
                device.RenderState.PointScaleB = this.p57;
                device.RenderState.PointScaleC = this.p58;
                device.RenderState.PointScaleEnable = this.p59;
                device.RenderState.PointSize = this.p60;
                device.RenderState.PointSizeMax = this.p61;
                device.RenderState.PointSizeMin = this.p62;
                device.RenderState.PointSpriteEnable = this.p63;
                device.RenderState.PositionDegree = this.p64;
                device.RenderState.RangeFogEnable = this.p65;
                device.RenderState.ReferenceAlpha = this.p66;
                device.RenderState.ReferenceStencil = this.p67;
                device.RenderState.ScissorTestEnable = this.p68;
                device.RenderState.SeparateAlphaBlendEnabled = this.p69;
                device.RenderState.ShadeMode = this.p70;
                device.RenderState.SlopeScaleDepthBias = this.p71;
                device.RenderState.SourceBlend = this.p72;
                device.RenderState.SpecularEnable = this.p73;
                device.RenderState.SpecularMaterialSource = this.p74;
                device.RenderState.SrgbWriteEnable = this.p75;
                device.RenderState.StencilEnable = this.p76;
                device.RenderState.StencilFail = this.p77;
                device.RenderState.StencilFunction = this.p78;
                device.RenderState.StencilMask = this.p79;
                device.RenderState.StencilPass = this.p80;
                device.RenderState.StencilWriteMask = this.p81;
                device.RenderState.StencilZBufferFail = this.p82;
                device.RenderState.TextureFactor = this.p83;
                device.RenderState.TweenFactor = this.p84;
                device.RenderState.TwoSidedStencilMode = this.p85;
                device.RenderState.UseWBuffer = this.p86;
                device.RenderState.VertexBlend = this.p87;
                device.RenderState.Wrap0 = this.p88;
                device.RenderState.Wrap1 = this.p89;
                device.RenderState.Wrap10 = this.p90;
                device.RenderState.Wrap11 = this.p91;
                device.RenderState.Wrap12 = this.p92;
                device.RenderState.Wrap13 = this.p93;
                device.RenderState.Wrap14 = this.p94;
                device.RenderState.Wrap14 = this.p95;
                device.RenderState.Wrap15 = this.p96;
                device.RenderState.Wrap2 = this.p97;
                device.RenderState.Wrap3 = this.p98;
                device.RenderState.Wrap4 = this.p99;
                device.RenderState.Wrap5 = this.pA0;
                device.RenderState.Wrap6 = this.pA1;
                device.RenderState.Wrap7 = this.pA2;
                device.RenderState.Wrap8 = this.pA3;
                device.RenderState.Wrap9 = this.pA4;
                device.RenderState.ZBufferEnable = this.pA5;
                device.RenderState.ZBufferFunction = this.pA6;
                device.RenderState.ZBufferWriteEnable = this.pA7;
                // For each saved light, the light at the same index gets the saved properties and
                // enable flag, and then Update, which applies them to the device.
                for (int i = 0; i < lights.Length; i++) {
                    device.Lights[i].FromLight(lights[i]);
                    device.Lights[i].Enabled = lightEnableds[i];
                    device.Lights[i].Update();
                }
                // Projection and view are restored last; the world transform keeps whatever value
                // the device holds after the reset.
                device.Transform.Projection = this.p;
                device.Transform.View = this.v;
            }
        }

        /// <summary>
        /// αブレンディングのモードです。
        /// </summary>
        public enum AlphaBlendingMode : int {
            /// <summary>
            /// The explicit values fix the integer each mode maps to when cast to int. Normal is
            /// the alpha-weighted blend, source over destination.
            /// </summary>
            Normal = 0,
            /// <summary>
            /// Adds the alpha-weighted source onto the destination, as set in
            /// ChangeAlphaBlendingMode.
            /// </summary>
            Addition = 1,
            /// <summary>
            /// Multiplies the source by the inverted destination color and discards the
            /// destination, as set in ChangeAlphaBlendingMode.
            /// </summary>
            Reverse = 2,
        }
    }
}

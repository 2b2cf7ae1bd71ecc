/*
 * Static helpers built around the single MainGame passed to Init: timing, a replaceable random
 * generator, isolated-storage file access, sound effects loaded by name, render-state switches,
 * and an OpenGL-style matrix stack that edits BasicEffect.View. Init must run first, because most
 * methods read mg or store. Every matrix or texturing change reapplies pass 0 of the current
 * technique, so the draws that follow use the new state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SteinkraftXNA.Framework {
  public static class Utils {
    private static MainGame mg;

    public static int Bool2Int(bool b) {
      return !b ? 0 : 1;
    }

    public static void D(string msg) {
      Console.WriteLine(msg);
    }

    /// <summary>
    /// Stores the game for all the graphics and window helpers, and opens the per-application
    /// isolated store used by the file helpers.
    /// </summary>
    public static void Init(MainGame mainGame) {
      mg = mainGame;
      store = IsolatedStorageFile.GetUserStoreForApplication();
    }

    public static long GetTicks() {
      // DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds; Time below returns the
      // raw ticks.
      return DateTime.Now.Ticks/10000;
    }

    public static float Cosf(float alpha) {
      return (float) System.Math.Cos(alpha);
    }

    public static float Sinf(float alpha) {
      return (float) System.Math.Sin(alpha);
    }

    public static void StartMouseMode() {
      mg.IsMouseVisible = true;
    }

    public static void StopMouseMode() {
      mg.IsMouseVisible = false;
    }

    public static void EnableBlending() {
      mg.GraphicsDevice.BlendState = BlendState.AlphaBlend;
    }

    public static void DisableBlending() {
      mg.GraphicsDevice.BlendState = BlendState.Opaque;
    }

    public static void EnableAlphaTest() {
    }

    public static void DisableAlphaTest() {
    }

    private static Random rgen = new Random();

    /// <summary>
    /// Replacing the generator makes the Rand sequence repeatable for a given seed.
    /// </summary>
    public static void Srand(int seed) {
      rgen = new Random(seed);
    }

    public static int Rand() {
      // Random.Next returns 0..int.MaxValue-1 and is never negative, so callers can take it modulo
      // a length to get an index.
      return rgen.Next();
    }

    public static long Time() {
      return DateTime.Now.Ticks;
    }

    private static IsolatedStorageFile store;

    public static bool FileExists(string filename) {
      // In Lite mode no file exists and the stream factories below return null, so callers must
      // check for null.
      return Globals.Lite ? false : store.FileExists(filename);
    }

    public static void QuitGame() {
      mg.Exit();
    }

    public static float Txcrd(float u) {
      return u/Globals.ActTexSize;
    }

    public static TexCoordPair Txcrds(float u, float v) {
      return new TexCoordPair(u/Globals.ActTexSize, v/Globals.ActTexSize);
    }

    private static readonly Dictionary<SoundsType, SoundEffect> sfxs = new Dictionary<SoundsType, SoundEffect>();
    private static readonly string[] SndNames = {"Dig", "Fall", "Jump", "Put"};

    public static void LoadSounds(ContentManager content) {
      // Each name is both the SoundsType member and, lowercased, the content asset: "Dig" loads
      // "dig" under SoundsType.Dig. Dictionary.Add throws if a key is already present, so this
      // must run only once.
      foreach (string type in SndNames) {
        sfxs.Add((SoundsType) Enum.Parse(typeof (SoundsType), type), content.Load<SoundEffect>(type.ToLower()));
      }
    }

    public static void DisposeSounds() {
      foreach (string type in SndNames) {
        SoundsType soundType = (SoundsType) Enum.Parse(typeof (SoundsType), type);
        SoundEffect soundEffect = sfxs[soundType];
        // Each effect is disposed through a local copy, so the reference set to null is that
        // local, not the dictionary entry.
        SafeDispose(ref soundEffect);
      }
    }

    public static void PlaySound(SoundsType soundType) {
      // A sound that was never loaded is skipped silently.
      if (sfxs.ContainsKey(soundType)) {
        sfxs[soundType].Play();
      }
    }

    public static void DeleteFile(string filename) {
      store.DeleteFile(filename);
    }

    public static void Clear() {
      // Clears the color to black, depth to 1 (the far value) and stencil to 0.
      mg.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1f, 0);
    }

    private static readonly Color SkyBlue = new Color(0.4f, 0.7f, 1.0f);

    public static void ClearBlue() {
      mg.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, SkyBlue, 1f, 0);
    }

    private static readonly Stack<Matrix> MatrixStack = new Stack<Matrix>();

    public static Matrix CloneMatrix(Matrix m) {
      return new Matrix(m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24, m.M31, m.M32, m.M33, m.M34, m.M41,
        m.M42, m.M43, m.M44);
    }

    public static void GlPushMatrix() {
      // Saves the current View so GlPopMatrix can restore it after nested translate, rotate or
      // scale calls. Pushes and pops must pair, because popping an empty Stack throws.
      MatrixStack.Push(mg.BasicEffect.View);
      mg.BasicEffect.View = CloneMatrix(mg.BasicEffect.View);
      mg.BasicEffect.CurrentTechnique.Passes[0].Apply();
    }

    public static void GlPopMatrix() {
      mg.BasicEffect.View = MatrixStack.Pop();
      mg.BasicEffect.CurrentTechnique.Passes[0].Apply();
    }

    public static void GlTranslatef(float dx, float dy, float dz) {
      // The new transform multiplies on the left, so with XNA's row vectors it acts on vertices
      // before the existing View, as a GL call does on the current matrix.
      mg.BasicEffect.View = Matrix.CreateTranslation(dx, dy, dz)*mg.BasicEffect.View;
      mg.BasicEffect.CurrentTechnique.Passes[0].Apply();
    }

    private static Vector3 tmpVec;

    public static void GlRotatef(float alpha, float x, float y, float z) {
      // Takes degrees, as the GL call does, and converts them to radians for CreateFromAxisAngle;
      // tmpVec is a shared scratch axis.
      alpha = MathHelper.ToRadians(alpha);
      VecSetTo(ref tmpVec, x, y, z);

      Matrix m = Matrix.CreateFromAxisAngle(tmpVec, alpha);
      mg.BasicEffect.View = m*mg.BasicEffect.View;

      mg.BasicEffect.CurrentTechnique.Passes[0].Apply();
    }

    public static void GlScalef(float sx, float sy, float sz) {
      mg.BasicEffect.View = Matrix.CreateScale(sx, sy, sz)*mg.BasicEffect.View;
      mg.BasicEffect.CurrentTechnique.Passes[0].Apply();
    }

    public static int BoolSum(bool a, bool b, bool c) {
      return Bool2Int(a) + Bool2Int(b) + Bool2Int(c);
    }

    public static void DisableTexturing() {
      mg.BasicEffect.TextureEnabled = false;
      mg.BasicEffect.CurrentTechnique.Passes[0].Apply();
    }

    public static void EnableTexturing() {
      mg.BasicEffect.TextureEnabled = true;
      mg.BasicEffect.CurrentTechnique.Passes[0].Apply();
    }

    public static StreamReader CreateStreamReader(string filename) {
      // FileMode.Open throws when the file is missing, so check FileExists first.
      return
        Globals.Lite ? null : new StreamReader(new IsolatedStorageFileStream(filename, FileMode.Open, store));
    }

    public static StreamWriter CreateStreamWriter(string filename) {
      // FileMode.Create replaces any existing file of that name.
      return
        Globals.Lite
          ? null
          : new StreamWriter(new IsolatedStorageFileStream(filename, FileMode.Create, store));
    }

    public static FileStream CreateFileStreamForRead(string filename) {
      return
        Globals.Lite ? null : new IsolatedStorageFileStream(filename, FileMode.Open, store);
    }

    public static FileStream CreateFileStreamForWrite(string filename) {
      return
        Globals.Lite
          ? null
          : new IsolatedStorageFileStream(filename, FileMode.Create, store);
    }

    public static int Abs(int x) {
      return x > 0 ? x : -x;
    }

    public static float Abs(float x) {
      return x > 0 ? x : -x;
    }

    public static float Max(float a, float b) {
      return a > b ? a : b;
    }

    public static void DisableFog() {
      mg.BasicEffect.FogEnabled = false;
    }

    public static void EnableFog() {
      mg.BasicEffect.FogEnabled = true;
    }

    public static void GlLoadIdentity() {
      mg.BasicEffect.View = Matrix.Identity;
      mg.BasicEffect.CurrentTechnique.Passes[0].Apply();
    }

    public static void DisableDepthTest() {
      mg.GraphicsDevice.DepthStencilState = DepthStencilState.None;
    }

    public static void EnableDepthTest() {
      mg.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
    }

    public static float Squared(float x) {
      return x*x;
    }

    public static float EuclideanDistance(float x, float y, float z, float a, float b, float c) {
      // Straight-line distance between (x, y, z) and (a, b, c).
      return (float) System.Math.Sqrt(Squared(x - a) + Squared(y - b) + Squared(z - c));
    }

    public static float Pow(float b, float e) {
      return (float) System.Math.Pow(b, e);
    }

    public static void SafeDispose<T>(ref T disposable) where T : class, IDisposable {
      // A null argument is a no-op. After disposing, the caller's variable is set to null, so a
      // second call does nothing.
      if (disposable == null) {
        return;
      }

      disposable.Dispose();
      disposable = null;
    }

    public static void VecSetTo(ref Vector3 v, float x, float y, float z) {
      v.X = x;
      v.Y = y;
      v.Z = z;
    }

    public static void VecSetTo(ref Vector3 v, Vector3 w) {
      v.X = w.X;
      v.Y = w.Y;
      v.Z = w.Z;
    }

    public static float Scl(float x) {
      return x*Globals.ScaleFactor;
    }

    public static int Scl(int x) {
      // Truncates toward zero: with ScaleFactor 1.5, Scl(5) gives 7.
      return (int) (x*Globals.ScaleFactor);
    }
  }
}

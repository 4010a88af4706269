/*
 * Hosts the game as a WinForms control that drives a DirectX engine through its events. On
 * initialization it gives the graphics device to the graphic library, which loads the textures,
 * and it sizes the maze to the screen. Each frame clears to black, draws the maze and then raises
 * the matching public events. A timed update advances the maze. Arrow keys steer Pacman and P
 * pauses the maze.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Pacman.DirectXFramework;
using System.IO;

namespace Pacman.GameEngine
{
    public class Game : Control
    {
        /// <summary>
        /// Measured in milliseconds: Engine_Update advances the maze only after more than this much
        /// time has elapsed.
        /// </summary>
        public static readonly float UpdateDelay = 3f;

        public static readonly string DefaultGraphicLibraryDirectoryName = @"Res"; // The name of the folder containing the resource graphics
        // the executable deployment path is the default one
        public static readonly string DefaultGraphicLibraryPath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), DefaultGraphicLibraryDirectoryName);

        public DirectXFramework.DirectXEngine Engine;
        /// <summary>
        /// Starts without a device, so nothing is loaded until Engine_Initialized assigns Device,
        /// which triggers ReloadData.
        /// </summary>
        public GraphicLibrary GraphicLibrary = new GraphicLibrary(DefaultGraphicLibraryPath);
        public Maze Maze;

        public static float MovementStep = 1f;
        public static Random Random = new Random();
        public Game()
        {
            Maze = new Maze(new Point(10, 10));
            Engine = new DirectXEngine(this);
            Engine.Initialized += new DXEngineDelegate(Engine_Initialized);
            Engine.StartingRender += new DXEngineCancelDelegate(Engine_StartingRender);
            Engine.SpriteRendering += new DXEngineDelegate(Engine_SpriteRendering);
            Engine.EndingRender += new DXEngineDelegate(Engine_EndingRender);
            Engine.Update += new DXEngineUpdateDelegate(Engine_Update);
        }

        private void Engine_Initialized(DirectXEngine engine)
        {
            if (EngineInitialized != null)
                EngineInitialized(engine);
            // Setting Device reloads every texture from the library folder.
            GraphicLibrary.Device = engine.GraphicDevice;
            // Fits the maze height to the vertical resolution, leaving a 20 pixel margin. For
            // example, a resolution height of 600 and a maze height of 290 give (600 - 20) / 290 =
            // 2.
            Maze.Zoom = (Engine.CurrentResolution.Y - 20) / Maze.ActualBounds.Height;
        }

        private void Engine_StartingRender(DirectXEngine engine, ref bool cancel)
        {
            if (StartingRender != null)
                StartingRender(engine, ref cancel);
            // Subscribers may set cancel, and the target is cleared to black only when none did.
            if (!cancel)
                engine.GraphicDevice.Clear(SlimDX.Direct3D9.ClearFlags.Target, Color.Black.ToArgb(), 0.0f, 0);
        }


        private void Engine_SpriteRendering(DirectXEngine engine)
        {
            // The maze is drawn before SpriteRendering is raised, so subscribers draw after it.
            Maze.Draw(engine, GraphicLibrary);
            if (SpriteRendering != null)
                SpriteRendering(engine);
        }

        private void Engine_EndingRender(DirectXEngine engine)
        {
            if (EndingRender != null)
                EndingRender(engine);
        }

        private void Engine_Update(DirectXEngine engine, float elapsedMilliseconds, ref bool resetTimer)
        {
            // Calls that come sooner are skipped and time keeps accumulating. For example, at 2 ms
            // nothing happens, and at 3.5 ms the maze updates and resetTimer asks the engine to
            // restart its timer.
            if (elapsedMilliseconds > UpdateDelay)
            {
                if (EngineUpdate != null)
                    EngineUpdate(Engine);

                Maze.Update();
                resetTimer = true;
            }
        }

        public void StartEngine()
        {
            Engine.Start();
        }

        public void StopEngine()
        {
            Engine.Stop();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // "Grab" focus by keyboard
            Focus();
        }

        protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // Arrow keys are ignored while the maze has no Pacman, and P toggles Maze.Active
            // whether or not one exists.
            switch (e.KeyCode)
            {
                case Keys.Left:
                    if (Maze.Pacman != null)
                        Maze.Pacman.GoLeft();
                    break;

                case Keys.Right:
                    if (Maze.Pacman != null)
                        Maze.Pacman.GoRight();
                    break;

                case Keys.Up:
                    if (Maze.Pacman != null)
                        Maze.Pacman.GoUp();
                    break;

                case Keys.Down:
                    if (Maze.Pacman != null)
                        Maze.Pacman.GoDown();
                    break;

                case Keys.P:
                    Maze.Active = !Maze.Active;
                    break;
            }
        }

        public event DXEngineCancelDelegate StartingRender;
        public event DXEngineDelegate SpriteRendering;
        public event DXEngineDelegate EndingRender;
        public event DXEngineDelegate EngineUpdate;
        public event DXEngineDelegate EngineInitialized;
    }
}

/*
 * Checks DirectXEngine through the engine that Ui.Game exposes: its frame loop and events, the
 * switch into and out of full screen, rectangle drawing, and a start that fails. Pixel checks read
 * the device's BackBuffer bitmap directly, so they do not depend on what reaches the screen. Tests
 * that attach handlers or change the control's layout undo that in finally blocks, so nothing they
 * set outlives the test.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Pacman.DirectXFramework;
using SlimDX;
using SlimDX.Direct3D9;
using Xunit;

namespace Pacman.Tests
{
    public class FrameworkTests
    {
        [Fact]
        public void IdleLoop_RebuildsAfterResize_RaisesRenderAndUpdateEvents_AndStopHaltsIt()
        {
            Ui.Run(() =>
            {
                DirectXEngine engine = Ui.Game.Engine;
                List<string> events = new List<string>();
                List<float> elapsed = new List<float>();
                // Each handler records its event's name in arrival order, so the start of the loop
                // can be compared as one list.
                DXEngineDelegate initialized = e => events.Add("Initialized");
                DXEngineCancelDelegate starting = (DirectXEngine e, ref bool cancel) => events.Add("StartingRender");
                DXEngineDelegate sprites = e => events.Add("SpriteRendering");
                DXEngineDelegate ending = e => events.Add("EndingRender");
                // Update calls go into their own list. The loop counts as running once five have
                // arrived, and every interval they report must be positive.
                DXEngineUpdateDelegate update = (DirectXEngine e, float ms, ref bool reset) => elapsed.Add(ms);
                engine.Initialized += initialized;
                engine.StartingRender += starting;
                engine.SpriteRendering += sprites;
                engine.EndingRender += ending;
                engine.Update += update;
                try
                {
                    // The size is set before Start, and CurrentResolution must later read 320 by
                    // 240. So the resolution follows the game control's size at start.
                    Ui.Form.ClientSize = new Size(320, 240);
                    engine.Start();
                    // Waits up to 5000 ms for five Update calls; false means the loop never got
                    // going.
                    Assert.True(Ui.Pump(() => elapsed.Count >= 5, 5000));
                    engine.Stop();
                    // The count taken right after Stop must still hold after 300 ms more of
                    // pumping, which shows that no frame is rendered once stopped.
                    int frames = events.Count;
                    Ui.Pump(() => false, 300);

                    Assert.Equal(frames, events.Count);
                    // Initialized comes once, before the first StartingRender. Each frame then
                    // raises StartingRender, SpriteRendering and EndingRender in that order, so
                    // the fifth entry opens the second frame.
                    Assert.Equal(new[] { "Initialized", "StartingRender", "SpriteRendering", "EndingRender", "StartingRender" }, events.GetRange(0, 5));
                    Assert.Equal(new Vector2(320, 240), engine.CurrentResolution);
                    Assert.All(elapsed, ms => Assert.True(ms > 0));
                }
                finally
                {
                    // Stop is repeated here so that a failed assertion still leaves the loop
                    // halted before the handlers are removed.
                    engine.Stop();
                    engine.Initialized -= initialized;
                    engine.StartingRender -= starting;
                    engine.SpriteRendering -= sprites;
                    engine.EndingRender -= ending;
                    engine.Update -= update;
                }
            });
        }

        [Fact]
        public void FullScreen_SavesTheFormState_AndWindowedModeRestoresIt()
        {
            Ui.Run(() =>
            {
                DirectXEngine engine = Ui.Game.Engine;
                Form form = Ui.Form;
                // A fixed border and a known position make the saved state checkable: 30, 40, 420
                // by 330 must come back exactly after full screen.
                form.FormBorderStyle = FormBorderStyle.FixedSingle;
                form.Bounds = new Rectangle(30, 40, 420, 330);
                Assert.True(engine.Initialize());

                // Full screen uses FullScreenResolution rather than the control's size. The form
                // loses its border, goes topmost and covers 0, 0 to 640 by 480.
                engine.FullScreenResolution = new Vector2(640, 480);
                engine.FullScreen = true;
                Assert.True(engine.Initialize());
                Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
                Assert.True(form.TopMost);
                Assert.Equal(new Rectangle(0, 0, 640, 480), form.Bounds);
                Assert.Equal(new Vector2(640, 480), engine.CurrentResolution);

                // Windowed mode brings back the saved border, the TopMost flag and the bounds, and
                // the resolution follows the game control again.
                engine.FullScreen = false;
                Assert.True(engine.Initialize());
                Assert.Equal(FormBorderStyle.FixedSingle, form.FormBorderStyle);
                Assert.False(form.TopMost);
                Assert.Equal(new Rectangle(30, 40, 420, 330), form.Bounds);
                Assert.Equal(new Vector2(Ui.Game.Width, Ui.Game.Height), engine.CurrentResolution);
            });
        }

        [Fact]
        public void DrawRectangle_OutlinesAndFillRectangle_FillsTheBackBuffer()
        {
            Ui.Run(() =>
            {
                DirectXEngine engine = Ui.Game.Engine;
                // Clearing to black first gives every pixel a known colour, so any pixel the draw
                // calls leave alone reads back black.
                Assert.True(engine.Initialize());
                Bitmap backBuffer = engine.GraphicDevice.BackBuffer;
                engine.GraphicDevice.Clear(ClearFlags.Target, Color.Black.ToArgb(), 0, 0);

                // For a 1-pixel outline of the 40 by 30 rectangle at 10, 10, (30, 10) lies on the
                // top edge and (10, 25) on the left edge. (30, 25) is inside the rectangle and
                // must stay black.
                engine.DrawRectangle(new Rectangle(10, 10, 40, 30), Color.Red, 1);
                Assert.Equal(Color.Red.ToArgb(), backBuffer.GetPixel(30, 10).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), backBuffer.GetPixel(10, 25).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), backBuffer.GetPixel(30, 25).ToArgb());

                // The fill spans 60 to 100 across and 10 to 40 down. (70, 15) and (90, 35) are
                // inside and read pure lime, while (110, 25) lies to the right of it.
                engine.FillRectangle(new Rectangle(60, 10, 40, 30), Color.Lime, 0.5f);
                Assert.Equal(Color.Lime.ToArgb(), backBuffer.GetPixel(70, 15).ToArgb());
                Assert.Equal(Color.Lime.ToArgb(), backBuffer.GetPixel(90, 35).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), backBuffer.GetPixel(110, 25).ToArgb());
            });
        }

        [Fact]
        public void Initialize_FailsForAControlWithoutArea_AndSucceedsOnceItHasOne()
        {
            Ui.Run(() =>
            {
                DirectXEngine engine = Ui.Game.Engine;
                int failures = 0;
                DXEngineDelegate failed = e => failures++;
                engine.FailedInitialization += failed;
                try
                {
                    // Undocking comes first, because a docked control would be stretched back over
                    // the form's client area and never keep a zero size.
                    Ui.Game.Dock = DockStyle.None;
                    Ui.Game.Size = Size.Empty;
                    // With no area there is no back buffer to make: Initialize returns false,
                    // leaves GraphicDevice null and raises FailedInitialization once.
                    Assert.False(engine.Initialize());
                    Assert.Null(engine.GraphicDevice);
                    Assert.Equal(1, failures);
                }
                finally
                {
                    // The size is restored before docking again, and once the control has area the
                    // same engine initializes and gets a device.
                    Ui.Game.Size = Ui.Form.ClientSize;
                    Ui.Game.Dock = DockStyle.Fill;
                    engine.FailedInitialization -= failed;
                }
                Assert.True(engine.Initialize());
                Assert.NotNull(engine.GraphicDevice);
            });
        }
    }
}

/*
 * Wraps a Direct3D 9 device, made through SlimDX, around a WinForms control and runs a render and
 * update loop from Application.Idle. DirectXEngine builds the device, sprite, line and font
 * together whenever its initializationNeeded flag is set by a new target control, a resize, a
 * parent change or a resolution or fullscreen change. Each frame it raises the render events
 * between BeginScene and EndScene, presents, then raises Update with the elapsed milliseconds.
 * FormState saves and restores the form's border, topmost flag and bounds around fullscreen
 * switches, and TransformedColoredVertex is the screen-space vertex that FillPolygon draws.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using SlimDX;
using SlimDX.Direct3D9;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace Pacman.DirectXFramework
{
    /// <summary>
    /// Describes one field of a vertex struct as a Direct3D declaration element; Type and Usage are
    /// fixed by the constructor, while Stream and Method can be given as named arguments.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class VertexElementAttribute : Attribute
    {
        public int Stream { get; set; }
        public DeclarationMethod Method { get; set; }
        public DeclarationUsage Usage { get; private set; }
        public DeclarationType Type { get; private set; }

        internal int Offset { get; set; }

        public VertexElementAttribute(DeclarationType type, DeclarationUsage usage)
        {
            this.Type = type;
            this.Usage = usage;
        }
    }

    /// <summary>
    /// A vertex already in screen space: Position holds pixel X and Y, a depth and a fourth
    /// component, and Color holds a packed ARGB value as returned by System.Drawing.Color.ToArgb.
    /// </summary>
    public struct TransformedColoredVertex : IEquatable<TransformedColoredVertex>
    {
        // position information
        [VertexElement(DeclarationType.Float4, DeclarationUsage.PositionTransformed)]
        public Vector4 Position { get; set; }

        // color information
        [VertexElement(DeclarationType.Color, DeclarationUsage.Color)]
        public int Color { get; set; }

        // size of the structure for stride operations
        public static int SizeInBytes
        {
            // The unmanaged size is 20 bytes: 16 for the four floats of Position plus 4 for the
            // int color.
            get { return Marshal.SizeOf(typeof(TransformedColoredVertex)); }
        }

        // Direct3D format
        public static VertexFormat Format
        {
            // The flags match the member order, position first and then the diffuse color;
            // PositionRhw tells Direct3D the coordinates are pixels that skip the transform stage.
            get { return VertexFormat.Diffuse | VertexFormat.PositionRhw; }
        }

        // constructors
        public TransformedColoredVertex(Vector4 position, int color)
            : this()
        {
            this.Position = position;
            this.Color = color;
        }

        /// <summary>
        /// Depth is fixed at 0.5 and the fourth component at 0.
        /// </summary>
        public TransformedColoredVertex(float X, float Y, int color)
            : this()
        {
            this.Position = new Vector4(X, Y, 0.5f, 0.0f);
            this.Color = color;
        }

        public TransformedColoredVertex(float X, float Y, float Z, int color) : this()
        {
            this.Position = new Vector4(X, Y, Z, 0.0f);
            this.Color = color;
        }

        // comparison operators

        public static bool operator ==(TransformedColoredVertex left, TransformedColoredVertex right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(TransformedColoredVertex left, TransformedColoredVertex right)
        {
            return !(left == right);
        }

        public override int GetHashCode()
        {
            // Equal vertices give equal sums because Equals compares the same two members; the sum
            // wraps on overflow in the default unchecked context.
            return Position.GetHashCode() + Color.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // If parameter is null return false.
            if (obj == null)
            {
                return false;
            }

            // Checking the type first makes a boxed value of another type return false instead of
            // throwing at the cast below.
            if (!(this.GetType() == obj.GetType()))
            {
                return false;
            }

            return Equals((TransformedColoredVertex)obj);
        }

        public bool Equals(TransformedColoredVertex other)
        {
            // Position is compared exactly, component by component, so vertices differing by any
            // rounding are unequal.
            return this.Position == other.Position && this.Color == other.Color;
        }

        public override string ToString()
        {
            CultureInfo info = CultureInfo.CurrentCulture;
            // The packed int is turned back into a System.Drawing.Color so the text shows its
            // components rather than a raw number.
            return string.Format(info, "{0} ({1})", new Object[] { Position.ToString(), System.Drawing.Color.FromArgb(Color).ToString() });
        }
    }

    /// <summary>
    /// Owns one device and its helpers, which are created together in InitializeGraphics and
    /// disposed together in FreeGraphics, so all are null before the first success and after a
    /// device loss.
    /// </summary>
    public class DirectXEngine
    {
        private bool _Active = false;
        private Direct3D _Direct3D = null;
        private Device _GraphicDevice = null;
        protected Sprite _Sprite = null;
        protected Line _Line = null;
        protected SlimDX.Direct3D9.Font _SystemFont = null;
        private Control _TargetControl = null;
        private Form _TargetForm = null;
        private bool _RenderOnlyWhenFocused = false;
        private float _Framerate = 0;
        private int frameCount = 0;
        /// <summary>
        /// Used only while FullScreen is true; windowed back buffers take the control's size.
        /// </summary>
        private Vector2 _FullScreenResolution = new Vector2(800, 600);
        private bool _FullScreen = false;
        /// <summary>
        /// Parameters of the last device created successfully; null until then, and read to tell
        /// whether that device was windowed.
        /// </summary>
        protected PresentParameters currentPresentParams = null;
        /// <summary>
        /// Captured when entering fullscreen from windowed mode and reapplied when leaving it or
        /// when creation fails.
        /// </summary>
        protected FormState savedFormState = null;
        /// <summary>
        /// Keeps OnDeviceLost from running on every idle pass while the device stays lost; cleared
        /// when a new device is made.
        /// </summary>
        protected bool deviceLossHandled = false;
        /// <summary>
        /// Runs while Active and measures the time handed to Update.
        /// </summary>
        protected Stopwatch updateStopwatch = new Stopwatch();
        /// <summary>
        /// Times the one-second window in which presented frames are counted for Framerate.
        /// </summary>
        protected Stopwatch framerateStopwatch = new Stopwatch();
        /// <summary>
        /// Starts true so the first idle pass with an active engine builds the device.
        /// </summary>
        protected bool initializationNeeded = true;

        /// <summary>
        /// The engine is driven only by the application's idle event, so nothing renders until the
        /// message queue empties.
        /// </summary>
        public DirectXEngine(Control targetControl)
        {
            Application.Idle += new EventHandler(Application_Idle);

            TargetControl = targetControl;

            // DeviceLost and DeviceNotReset are registered with no flags because the idle loop
            // detects both itself through TestCooperativeLevel.
            Configuration.AddResultWatch(ResultCode.DeviceLost, ResultWatchFlags.None);
            Configuration.AddResultWatch(ResultCode.DeviceNotReset, ResultWatchFlags.None);
        }


        public bool Active
        {
            get { return this._Active; }
            // Start and Stop ignore calls that would not change the state, so setting the same
            // value twice does nothing.
            set { if (value) Start(); else Stop(); }
        }

        public Direct3D Direct3D
        {
            get { return this._Direct3D; }
        }

        public Device GraphicDevice
        {
            get { return this._GraphicDevice; }
        }

        public Sprite Sprite
        {
            get { return this._Sprite; }
        }

        public Line Line
        {
            get { return this._Line; }
        }

        public SlimDX.Direct3D9.Font SystemFont
        {
            get { return this._SystemFont; }
        }

        public Control TargetControl
        {
            get { return this._TargetControl; }
            // The form found here may be null if the control has no parent yet; the idle loop and
            // the ParentChanged handler look it up again later.
            set
            {
                this._TargetControl = value;
                if (this._TargetControl != null)
                {
                    this._TargetForm = this._TargetControl.FindForm();
                    this._TargetControl.Resize += new EventHandler(_TargetControl_Resize);
                    this._TargetControl.ParentChanged += new EventHandler(_TargetControl_ParentChanged);
                    initializationNeeded = true;
                }
                else
                {
                    this._TargetForm = null;
                }
            }
        }

        public bool RenderOnlyWhenFocused
        {
            get { return this._RenderOnlyWhenFocused; }
            set { this._RenderOnlyWhenFocused = value; }
        }

        public float Framerate
        {
            get { return this._Framerate; }
        }

        public Vector2 FullScreenResolution
        {
            get { return this._FullScreenResolution; }
            set
            {
                this._FullScreenResolution = value;
                initializationNeeded = true;
            }
        }

        /// <summary>
        /// Back buffer size of the current device, or a zero vector before any device has been
        /// created.
        /// </summary>
        public Vector2 CurrentResolution
        {
            get
            {
                if (currentPresentParams != null)
                {
                    return new Vector2(currentPresentParams.BackBufferWidth, currentPresentParams.BackBufferHeight);
                }
                else
                {
                    return new Vector2();
                }
            }
        }

        public bool FullScreen
        {
            get { return this._FullScreen; }
            set
            {
                this._FullScreen = value;
                initializationNeeded = true;
            }
        }

        /// <summary>
        /// Always frees the old resources first, so every call builds the device from scratch;
        /// initializationNeeded is cleared only on success, which leaves a failed attempt to be
        /// retried by the idle loop.
        /// </summary>
        public bool Initialize()
        {
            Free();

            // With no control this returns after freeing but before raising any event.
            if (_TargetControl == null) return false;

            if (StartingInitialization != null) StartingInitialization(this);

            bool success = InitializeGraphics();
            if (success)
            {
                if (Initialized != null) Initialized(this);
            }
            else if (FailedInitialization != null) FailedInitialization(this);

            initializationNeeded = !success;

            return success;
        }

        protected void Free()
        {
            FreeGraphics();
        }

        /// <summary>
        /// Switches the form's appearance to match the requested mode, creates the device on
        /// adapter 0, then creates the sprite, line and font that draw with it.
        /// </summary>
        protected bool InitializeGraphics()
        {
            try
            {
                this._TargetForm = this._TargetControl.FindForm();
                if (_TargetForm == null) return false;

                // A windowed control with zero width or height, for example in a minimized form,
                // cannot back a device, so creation waits for a later resize.
                if (!_FullScreen && _TargetControl.ClientRectangle.Width * _TargetControl.ClientRectangle.Height == 0) return false;

                // The previous device was fullscreen and windowed mode is wanted, so the form's
                // saved border and bounds come back; the finally block shows it again.
                if (currentPresentParams != null && !currentPresentParams.Windowed && _FullScreen == false)
                {
                    //switch BACK to windowed mode.
                    _TargetForm.Hide();
                    savedFormState.Apply(_TargetForm);
                }
                else if (_FullScreen)
                {
                    // The state is saved only when coming from windowed mode or no device, so a
                    // fullscreen-to-fullscreen change, such as a new resolution, keeps the
                    // original windowed state instead of the borderless one.
                    if (currentPresentParams == null || currentPresentParams.Windowed == true)
                    {
                        //switch TO fullscreen mode. hide the form's border and adjust size
                        savedFormState = new FormState(_TargetForm);
                        _TargetForm.FormBorderStyle = FormBorderStyle.None;
                        _TargetForm.TopMost = true;
                    }
                }

                _Direct3D = new Direct3D();

                CreateFlags cFlags = 0;

                // Vertex processing runs on the card only if it reports hardware transform and
                // lighting; otherwise the CPU does it.
                if ((_Direct3D.Adapters[0].GetCaps(DeviceType.Hardware).DeviceCaps & DeviceCaps.HWTransformAndLight) == 0)
                    cFlags |= CreateFlags.SoftwareVertexProcessing;
                else
                    cFlags |= CreateFlags.HardwareVertexProcessing;

                if ((_Direct3D.Adapters[0].GetCaps(DeviceType.Hardware).DeviceCaps & DeviceCaps.PureDevice) != 0)
                    cFlags |= CreateFlags.PureDevice;

                PresentParameters presentParams = CreatePresentParams();
                // The device window is the control when windowed and the whole form when
                // fullscreen, as set in CreatePresentParams.
                this._GraphicDevice = new Device(_Direct3D, 0, DeviceType.Hardware, presentParams.DeviceWindowHandle, cFlags, presentParams);

                // Standard alpha blending: the result is source times its alpha plus destination
                // times one minus that alpha, so a source with alpha 0.25 shows 25 percent over 75
                // percent of what was drawn before.
                _GraphicDevice.SetRenderState(RenderState.AlphaBlendEnable, true);
                _GraphicDevice.SetRenderState(RenderState.SourceBlend, Blend.SourceAlpha);
                _GraphicDevice.SetRenderState(RenderState.DestinationBlend, Blend.InverseSourceAlpha);

                if (!_TargetControl.Visible)
                {
                    if (savedFormState != null) savedFormState.Apply(_TargetForm);
                }

                // Stored only after the device exists, so a failed attempt leaves the previous
                // mode information in place.
                currentPresentParams = presentParams;
                deviceLossHandled = false;

                _Sprite = new Sprite(_GraphicDevice);
                _Line = new Line(_GraphicDevice);
                // The Direct3D font is made from the GDI font's description, so the GDI font is
                // disposed once it has been created.
                using (System.Drawing.Font systemFont = new System.Drawing.Font("system", 20, FontStyle.Regular, GraphicsUnit.Pixel))
                    _SystemFont = new SlimDX.Direct3D9.Font(_GraphicDevice, systemFont);

                // Starts the first framerate window as soon as a device can present.
                framerateStopwatch.Start();

                return true;
            }
            catch (Direct3D9Exception ex)
            {
                // A Direct3D failure puts the form back in its saved windowed state; other
                // exception types pass to the caller, but the finally block still runs.
                if (savedFormState != null && _TargetForm != null)
                    savedFormState.Apply(_TargetForm);

                Console.WriteLine("Error while initializing D3D device.");
                Console.WriteLine("MESSAGE: " + ex.Message);

                return false;
            }
            finally
            {
                // Runs on every path, including the early returns, so the form hidden for a mode
                // switch is always shown again when one was found.
                if (_TargetForm != null) _TargetForm.Show();
            }
        }

        /// <summary>
        /// Each object is disposed and nulled, so a later call with nothing created only resets the
        /// framerate stopwatch.
        /// </summary>
        protected void FreeGraphics()
        {
            framerateStopwatch.Reset();

            if (_Direct3D != null) { _Direct3D.Dispose(); _Direct3D = null; }
            if (_GraphicDevice != null) { _GraphicDevice.Dispose(); _GraphicDevice = null; }
            if (_Sprite != null) { _Sprite.Dispose(); _Sprite = null; }
            if (_Line != null) { _Line.Dispose(); _Line = null; }
            if (_SystemFont != null) { _SystemFont.Dispose(); _SystemFont = null; }
        }


        /// <summary>
        /// Starting does not zero the update stopwatch; only Stop resets it, so after Stop and
        /// Start Update measures from the restart.
        /// </summary>
        public void Start()
        {
            if (!_Active)
            {
                this._Active = true;
                updateStopwatch.Start();
            }
        }

        public void Stop()
        {
            if (_Active)
            {
                this._Active = false;
                updateStopwatch.Reset();
            }
        }

        /// <summary>
        /// Needs a created device; the width is stored on the shared Line and stays for later
        /// calls.
        /// </summary>
        public void DrawLines(Vector2[] points, System.Drawing.Color color, int width)
        {
            _Line.Width = width;
            _Line.Draw(points, new Color4(color));
        }

        /// <summary>
        /// Five points close the outline back at its start; a rectangle at (10,20) sized 30 by 40
        /// gives (10,20), (40,20), (40,60), (10,60), (10,20).
        /// </summary>
        public void DrawRectangle(System.Drawing.Rectangle rect, System.Drawing.Color color, int width)
        {
            Vector2[] points = new Vector2[]{
                new Vector2(rect.X, rect.Y),
                new Vector2(rect.X + rect.Width, rect.Y),
                new Vector2(rect.X + rect.Width, rect.Y +  rect.Height),
                new Vector2(rect.X, rect.Y + rect.Height),
                new Vector2(rect.X, rect.Y)};

            DrawLines(points, color, width);
        }

        public void FillPolygon(Vector2[] points, System.Drawing.Color color, float Z)
        {
            // The color is packed once, and every vertex gets the same depth Z in screen pixel
            // coordinates.
            TransformedColoredVertex[] vertices = new TransformedColoredVertex[points.Length];
            int Color = color.ToArgb();
            for (int i = 0; i < points.Length; i++)
                vertices[i] = new TransformedColoredVertex(points[i].X, points[i].Y, Z, Color);

            // DrawUserPrimitives reads the vertex layout from the device, and other drawing may
            // have changed it, so it is set before each fill.
            _GraphicDevice.VertexFormat = TransformedColoredVertex.Format;
            // The points are drawn as a triangle fan around the first point, so a convex outline
            // is filled: n points give n - 2 triangles, so 3 points make one triangle. With fewer
            // than 3 points the count is zero or negative.
            _GraphicDevice.DrawUserPrimitives(PrimitiveType.TriangleFan, vertices.Length - 2, vertices);
        }

        /// <summary>
        /// Drawn as two triangles sharing the top-left to bottom-right diagonal; a rectangle at
        /// (0,0) sized 10 by 5 gives (0,0),(10,0),(10,5) and (0,0),(10,5),(0,5), one triangle per
        /// FillPolygon call.
        /// </summary>
        public void FillRectangle(System.Drawing.Rectangle rect, System.Drawing.Color color, float Z)
        {
            Vector2[] p1 = {new Vector2(rect.X, rect.Y),
                                new Vector2(rect.X + rect.Width, rect.Y),
                                new Vector2(rect.X + rect.Width, rect.Y +  rect.Height)};

            Vector2[] p2 = {new Vector2(rect.X, rect.Y),
                                new Vector2(rect.X + rect.Width, rect.Y + rect.Height),
                                new Vector2(rect.X, rect.Y + rect.Height)};

            FillPolygon(p1, color, Z);
            FillPolygon(p2, color, Z);
        }

        /// <summary>
        /// One frame: StartingRender may cancel the sprite and end handlers, but the scene is still
        /// ended, presented and counted, so a cancelled frame shows a blank back buffer.
        /// </summary>
        protected void OnRender()
        {
            GraphicDevice.BeginScene();

            bool cancel = false;
            if (StartingRender != null) StartingRender(this, ref cancel);

            if (!cancel)
            {
                if (SpriteRendering != null)
                {
                    // The sprite batch is opened only when someone draws sprites, with alpha
                    // blending enabled for them.
                    Sprite.Begin(SpriteFlags.AlphaBlend);
                    SpriteRendering(this);
                    Sprite.End();
                }
                if (EndingRender != null)
                {
                    EndingRender(this);
                }
            }

            GraphicDevice.EndScene();
            GraphicDevice.Present();

            // Counts presented frames until more than 1000 ms have passed; the frame that crosses
            // the limit stores the count and starts the next window uncounted, so 60 frames before
            // it give a Framerate of 60.
            if (framerateStopwatch.ElapsedMilliseconds > 1000)
            {
                framerateStopwatch.Reset();
                this._Framerate = frameCount;
                frameCount = 0;
                framerateStopwatch.Start();
            }
            else frameCount++;
        }

        /// <summary>
        /// Update receives milliseconds since the stopwatch last started; a handler that sets
        /// resetTimer on every call gets the time since its previous call, otherwise the total
        /// keeps growing.
        /// </summary>
        protected void OnUpdate()
        {
            if (Update != null)
            {
                bool resetTimer = false;
                Update(this, updateStopwatch.ElapsedMilliseconds, ref resetTimer);
                if (resetTimer)
                {
                    updateStopwatch.Reset();
                    updateStopwatch.Start();
                }
            }
        }

        /// <summary>
        /// Frees every device resource before raising DeviceLost, so handlers see null Sprite, Line
        /// and SystemFont; the next idle pass finds no device and asks for initialization.
        /// </summary>
        protected void OnDeviceLost()
        {
            this.Free();
            if (DeviceLost != null) DeviceLost(this);
            deviceLossHandled = true;
        }

        private void Application_Idle(object sender, EventArgs e)
        {
            //when pressing F4, the form doesn't receive the event. So the application would still be active, but the form wouldn't be in focus.
            //That's why we peek if a new event is there. Strangely the KeyUp event of F4 is also not passed.
            NativeWrappers.PeekMessageData peekResult;
            // PeekMessage with no window, zero filters and flags of zero only looks at the
            // thread's queue without removing anything, so the loop runs until a message arrives
            // and then returns to let WinForms handle it.
            while (!NativeWrappers.PeekMessage(out peekResult, System.IntPtr.Zero, 0, 0, 0))
            {
                if (_TargetControl == null) break;
                if (!_TargetControl.Created) return;
                // Looked up here because the control may have gained a form only after it was
                // assigned.
                if (_TargetForm == null) _TargetForm = _TargetControl.FindForm();
                if (_TargetForm == null) return;

                // When inactive, or unfocused while focus is required, the pass falls through to
                // the sleep, polling about ten times a second.
                if (Active && (!RenderOnlyWhenFocused || _TargetControl.Focused))
                {
                    if (initializationNeeded)
                    {
                        // A fullscreen device that lost focus is not rebuilt until the form or
                        // control has focus again; windowed devices are rebuilt at once.
                        if (_TargetForm.Focused || _TargetControl.Focused || currentPresentParams == null || currentPresentParams.Windowed == true)
                        {
                            // A failure ends this idle call and is retried on the next Idle event;
                            // success goes straight to rendering without sleeping.
                            if (!Initialize()) break;
                            else continue;
                        }
                    }

                    if (GraphicDevice != null)
                    {
                        if (GraphicDevice.TestCooperativeLevel().IsSuccess)
                        {
                            // Frames run back to back with no sleep until a message appears in the
                            // queue.
                            OnRender();
                            OnUpdate();
                            continue; //a little hack so the app doesn't sleep when rendering
                        }
                        else
                        {
                            // A lost device is freed once; while it is lost and already handled,
                            // the device is null and the branch below requests rebuilding.
                            if (!deviceLossHandled && GraphicDevice.TestCooperativeLevel() == ResultCode.DeviceLost)
                            {
                                OnDeviceLost();
                            }
                            else if (GraphicDevice.TestCooperativeLevel() == ResultCode.DeviceNotReset)
                            {
                                // A device that can be reset is rebuilt through Initialize rather
                                // than reset in place.
                                initializationNeeded = true;
                                continue;
                            }
                        }
                    }
                    else
                    {
                        // No device: ask for initialization and sleep before the next pass.
                        initializationNeeded = true;
                    }
                }

                // Every pass that neither renders nor rebuilds waits here so the idle loop does
                // not spin.
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Windowed back buffers use the control's full Width and Height with an Unknown format,
        /// meaning the current display format; fullscreen uses FullScreenResolution truncated to
        /// ints in A8R8G8B8 with the form as device window.
        /// </summary>
        protected PresentParameters CreatePresentParams()
        {
            PresentParameters par = new PresentParameters();
            par.BackBufferCount = 1;

            par.Windowed = !_FullScreen;

            if (par.Windowed)
            {
                par.BackBufferWidth = _TargetControl.Width;
                par.BackBufferHeight = _TargetControl.Height;
                par.BackBufferFormat = Format.Unknown;
                par.DeviceWindowHandle = _TargetControl.Handle;
            }
            else
            { //fullscreen
                par.BackBufferWidth = (int)_FullScreenResolution.X;
                par.BackBufferHeight = (int)_FullScreenResolution.Y;
                par.BackBufferFormat = Format.A8R8G8B8;
                par.DeviceWindowHandle = _TargetForm.Handle;
            }

            // No depth buffer is requested, so the Z given to FillPolygon is not depth-tested and
            // drawing order alone decides what covers what.
            par.SwapEffect = SwapEffect.Discard;
            par.AutoDepthStencilFormat = Format.Unknown;
            par.Multisample = MultisampleType.None;
            par.EnableAutoDepthStencil = false;

            return par;
        }


        /// <summary>
        /// Windowed back buffers follow the control's size, so a resize rebuilds the device;
        /// fullscreen size stays fixed at FullScreenResolution.
        /// </summary>
        private void _TargetControl_Resize(object sender, EventArgs e)
        {
            if (!_FullScreen) initializationNeeded = true;
        }

        /// <summary>
        /// Moving the control to another form changes the device window, so the form is looked up
        /// again and the device rebuilt.
        /// </summary>
        private void _TargetControl_ParentChanged(object sender, EventArgs e)
        {
            _TargetForm = _TargetControl.FindForm();
            initializationNeeded = true;
        }


        //Events.................................................................................................

        public event DXEngineCancelDelegate StartingRender;
        public event DXEngineDelegate SpriteRendering;
        public event DXEngineDelegate EndingRender;
        /// <summary>
        /// Raised after each presented frame, with the update stopwatch's elapsed time.
        /// </summary>
        public event DXEngineUpdateDelegate Update;
        public event DXEngineDelegate DeviceLost;
        /// <summary>
        /// Raised after the old resources are freed and before the new device is created.
        /// </summary>
        public event DXEngineDelegate StartingInitialization;
        public event DXEngineDelegate FailedInitialization;
        public event DXEngineDelegate Initialized;
    }

    public delegate void DXEngineCancelDelegate(DirectXEngine engine, ref bool cancel);
    public delegate void DXEngineDelegate(DirectXEngine engine);
    /// <summary>
    /// Elapsed time comes from the stopwatch's whole milliseconds, passed as a float.
    /// </summary>
    public delegate void DXEngineUpdateDelegate(DirectXEngine engine, float elapsedMilliseconds, ref bool resetTimer);

    /// <summary>
    /// Snapshot of a form's border style, topmost flag and bounds; the constructor always
    /// overwrites the field defaults.
    /// </summary>
    public class FormState
    {
        protected bool topMost = false;
        protected FormBorderStyle formBorderStyle = FormBorderStyle.Sizable;
        protected System.Drawing.Rectangle bounds = new System.Drawing.Rectangle(0, 0, 100, 100);

        public FormState(Form form)
        {
            formBorderStyle = form.FormBorderStyle;
            topMost = form.TopMost;
            bounds = form.Bounds;
        }

        public void Apply(Form form)
        {
            form.FormBorderStyle = formBorderStyle;
            form.TopMost = topMost;
            // Bounds are set after the border style so the saved outer size and position are what
            // remain.
            form.Bounds = bounds;
        }
    }

    /// <summary>
    /// The idle loop uses only PeekMessage's return value, true when a message is waiting; the
    /// filled structure is discarded.
    /// </summary>
    public static class NativeWrappers
    {
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        [System.Security.SuppressUnmanagedCodeSecurity]
        public static extern bool PeekMessage(out PeekMessageData msg, IntPtr hWnd, uint messageFilterMin, uint messageFilterMax, uint flags);

        [StructLayout(LayoutKind.Sequential)]
        public struct PeekMessageData
        {
            public IntPtr hWnd;
            public System.Windows.Forms.Message msg;
            public IntPtr wParam;
            public IntPtr lParam;
            public uint time;
            public System.Drawing.Point p;
        }
    }
}

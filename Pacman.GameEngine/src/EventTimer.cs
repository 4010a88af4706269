/*
 * Provides a polled countdown built on a Stopwatch. Each Update checks whether Period milliseconds
 * have passed while Active, then calls OnTimeMethod, which subclasses override or which raises
 * OnTime. The handler's ref flag decides whether the count restarts or the timer deactivates.
 * Setting Active or Period resets the stopwatch, so changing either restarts the count from zero.
 */
using System.Xml;
using System.Diagnostics;

namespace Pacman.GameEngine
{
    /// <summary>
    /// Handlers set reset to true to keep the timer running for another period; if it is left
    /// false, the timer stops.
    /// </summary>
    public delegate void EventTimerDelegate(object sender, ref bool reset);

    /// <summary>
    /// Fires an event after specified amount of milliseconds.
    /// </summary>
    public abstract class EventTimer
    {
        #region Constructors

        public EventTimer() : this(1000) { }

        public EventTimer(int period)
        {
            Period = period;
            timer.Start();
        }

        public EventTimer(XmlNode node)
        {
            ReadFromXml(node);
            timer.Start();
        }
        
        #endregion

        #region Methods

        /// <summary>
        /// Nothing happens unless Update is called. The event fires on the first call after Period
        /// has elapsed, so timing is only as fine as the caller's update rate.
        /// </summary>
        public void Update()
        {
            if (Active && timer.ElapsedMilliseconds >= Period)
            {
                bool reset = false;
                OnTimeMethod(ref reset);
                if (reset)
                {
                    Reset();
                }
                else
                {
                    // Stop clears Active, and the Active setter resets the stopwatch without
                    // restarting it.
                    Stop();
                }
            }
        }

        /// <summary>
        /// The element name is taken from Name, which the gate and hunt timers set in their
        /// constructors.
        /// </summary>
        public XmlNode WriteToXml(XmlDocument doc)
        {
            XmlNode root = doc.CreateElement(Name);
            root.InnerText = Period.ToString();
            return root;
        }

        public void ReadFromXml(XmlNode node)
        {
            Period = int.Parse(node.InnerText);
        }

        public virtual void Stop()
        {
            this.Active = false;
        }

        public virtual void Start()
        {
            this.Active = true;
        }

        /// <summary>
        /// Zeroes the elapsed time and restarts counting only while active, so an inactive timer
        /// stays at zero until Start.
        /// </summary>
        public virtual void Reset()
        {
            this.timer.Reset();
            if (this.Active)
            {
                this.timer.Start();
            }
        }

        #endregion

        #region Properties

        private Stopwatch timer = new Stopwatch();

        public string Name;

        private bool _Active = true;

        public bool Active
        {
            get { return _Active; }
            set
            {
                _Active = value;
                Reset();
            }
        }

        private int _Period = 1000;

        public int Period
        {
            get { return _Period; }
            set
            {
                _Period = value;
                Reset();
            }
        }

        #endregion

        #region Events

        #region OnTime

        private event EventTimerDelegate OnTimeEvent;

        public virtual void OnTimeMethod(ref bool reset)
        {
            if (this.OnTimeEvent != null)
            {
                this.OnTimeEvent(this, ref reset);
            }
        }

        public event EventTimerDelegate OnTime
        {
            add
            {
                this.OnTimeEvent += value;
            }
            remove
            {
                this.OnTimeEvent -= value;
            }
        }

        #endregion

        #endregion
    }
}

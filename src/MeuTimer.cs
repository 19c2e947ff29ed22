/*
 * Wraps the Windows multimedia timer from WinMM as a designer component that raises Ticked at a
 * fixed period. Iniciar registers tickHandler with timeSetEvent, using Interval as both delay and
 * resolution, and Parar kills that timer; Resetar chains the two. Each callback adds Interval to
 * Tempo when ContarTempo is set, then raises Ticked carrying the current Tempo.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace meuTimer
{
	[DefaultEvent("Ticked"), ToolboxBitmap("meuTimer.MeuTimer.ico")]
	public class MeuTimer : Component
	{
		// Methods
		public MeuTimer()
		{
			this._Interval = 1000;
			this.InitializeComponent();
		}

		public MeuTimer(IContainer container)
		{
			this._Interval = 1000;
			container.Add(this);
			this.InitializeComponent();
		}

		private delegate void PararIniciar();

		// Properties
		[Description("Contagem de tempo interna")]
		public bool ContarTempo
		{
			get
			{
				return this._ContarTempo;
			}
			set
			{
				this._ContarTempo = value;
				// Switching counting on or off restarts the accumulated time from zero.
				this._Tempo = 0;
			}
		}

		[Browsable(false)]
		public bool Executando
		{
			get
			{
				return this._Executando;
			}
		}

		[Description("Intervalo em milisegundos")]
		public int Interval
		{
			get
			{
				return this._Interval;
			}
			set
			{
				// A new value only takes effect on the next Iniciar; a running timer keeps the
				// period it was created with.
				this._Interval = value;
			}
		}

		[Browsable(false), Category("MeuTimer")]
		public ulong Tempo
		{
			get
			{
				return this._Tempo;
			}
		}

		// Nested Types
		public class EventoTicked : EventArgs
		{
			private ulong _Tempo;

			// Methods
			public EventoTicked(ulong Tempo)
			{
				this._Tempo = Tempo;
			}

			// Properties
			public ulong Tempo
			{
				get
				{
					return this._Tempo;
				}
			}
		}

		// Events
		public event TickHandler Ticked;

		// Methods
		private void DispararTicked()
		{
			try
			{
				// Subscriber exceptions are swallowed so they never propagate back into the native
				// timer callback.
				if (this.Ticked != null)
				{
					this.Ticked(this, new EventoTicked(this._Tempo));
				}
			}
			catch (Exception)
			{
			}
		}

		[DllImport("WinMM.dll", SetLastError = true)]
		private static extern uint timeKillEvent(uint timerEventId);
		[DllImport("WinMM.dll", SetLastError = true)]
		private static extern uint timeSetEvent(int msDelay, int msResolution, TimerEventHandler handler, ref int userCtx, int eventType);
		public void Iniciar()
		{
			int userCtx = 0;
			this._Resetando = false;
			if (!this._Executando)
			{
				this._Tempo = 0;
				// The delegate is held in a field so it stays reachable while native code holds a
				// pointer to it.
				this._HandlerTick = new TimerEventHandler(this.tickHandler);
				// Event type 1 requests a periodic timer; a returned id of 0 means failure and
				// leaves Executando false.
				this.fastTimer = timeSetEvent(this._Interval, this._Interval, this._HandlerTick, ref userCtx, 1);
				this._Executando = this.fastTimer != 0;
			}
		}

		public void Parar()
		{
			if (this._Executando)
			{
				this._Executando = false;
				timeKillEvent(this.fastTimer);
				// The delegate is released only after timeKillEvent, so it stays alive while the
				// timer can still call it.
				this._HandlerTick = null;
			}
		}

		private void InitializeComponent()
		{
			this.components = new Container();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.Parar();
				this.Ticked = null;
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		public void Resetar()
		{
			// Guards against a nested Resetar while one is already running.
			if (!this._Resetando)
			{
				this._Resetando = true;
				try
				{
					this._Tempo = 0;
					this.Parar();
					this.Iniciar();
				}
				catch (Exception exception)
				{
					MessageBox.Show(exception.ToString(), "Erro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				this._Resetando = false;
			}
		}

		private void tickHandler(uint id, uint msg, ref int userCtx, int rsv1, int rsv2)
		{
			if (this._ContarTempo)
			{
				// With Interval 250, four ticks bring Tempo to 1000.
				this._Tempo += (ulong) this._Interval;
			}
			this.DispararTicked();
		}

		// Fields
		private bool _ContarTempo;
		private bool _Executando;
		[MarshalAs(UnmanagedType.FunctionPtr)]
		private TimerEventHandler _HandlerTick;
		private int _Interval;
		private bool _Resetando;
		private ulong _Tempo;
		private IContainer components;
		private uint fastTimer;

		// Nested Types
		public delegate void TickHandler(object sender, EventoTicked e);
		public delegate void TimerEventHandler(uint id, uint msg, ref int userCtx, int rsv1, int rsv2);
	}
}

/*
 * Tests MeuTimer through its public members and its Ticked event. Every timer comes from Novo: it
 * runs on a 20 ms Interval with ContarTempo on, and a CountdownEvent counts its ticks. The tests
 * wait for ticks, then check Tempo and Executando, because tick timing is not exact.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using meuTimer;
using Xunit;

namespace tests
{
	// Timing here is noisy: ticks are awaited for seconds, and a tick may still land just after Parar.
	public class MeuTimerTests : IDisposable
	{
		private static readonly TimeSpan Espera = TimeSpan.FromSeconds(10);
		private readonly Container container = new Container();

		private MeuTimer Novo(CountdownEvent ticks)
		{
			MeuTimer timer = new MeuTimer(this.container);
			timer.Interval = 20;
			timer.ContarTempo = true;
			// CountdownEvent.Signal throws once the count is zero, so the handler stops signalling
			// there while ticks go on.
			timer.Ticked += delegate { if (ticks.CurrentCount > 0) ticks.Signal(); };
			return timer;
		}

		/// <summary>
		/// Stops every timer still in the container, so none keeps ticking after its test ends.
		/// </summary>
		public void Dispose()
		{
			foreach (MeuTimer timer in this.container.Components)
			{
				timer.Parar();
			}
		}

		[Fact]
		public void IniciarTicksAndAgainChangesNothing()
		{
			CountdownEvent ticks = new CountdownEvent(3);
			MeuTimer timer = this.Novo(ticks);
			timer.Iniciar();
			Assert.True(ticks.Wait(Espera));
			Assert.True(timer.Executando);
			ulong tempo = timer.Tempo;
			timer.Iniciar();
			Assert.True(timer.Tempo >= tempo);
		}

		[Fact]
		public void PararStopsTicks()
		{
			CountdownEvent ticks = new CountdownEvent(1);
			MeuTimer timer = this.Novo(ticks);
			timer.Iniciar();
			Assert.True(ticks.Wait(Espera));
			timer.Parar();
			Thread.Sleep(100);
			ulong tempo = timer.Tempo;
			Thread.Sleep(200);
			Assert.Equal(tempo, timer.Tempo);
			Assert.False(timer.Executando);
			timer.Parar();
		}

		[Fact]
		public void ContarTempoAddsIntervalEachTick()
		{
			CountdownEvent ticks = new CountdownEvent(3);
			MeuTimer timer = this.Novo(ticks);
			List<ulong> tempos = new List<ulong>();
			timer.Ticked += delegate(object sender, MeuTimer.EventoTicked e) { lock (tempos) tempos.Add(e.Tempo); };
			timer.Iniciar();
			Assert.True(ticks.Wait(Espera));
			timer.Parar();
			Thread.Sleep(100);
			// At a 20 ms Interval the first three ticks should report 20, 40 and 60. Later ticks
			// may land before Parar takes hold, so only those three are compared.
			Assert.Equal(new ulong[] { 20, 40, 60 }, tempos.GetRange(0, 3));
			Assert.Equal(tempos[tempos.Count - 1], timer.Tempo);
			timer.ContarTempo = false;
			// Switching ContarTempo off is expected to clear Tempo to zero right away.
			Assert.Equal(0UL, timer.Tempo);
			ticks.Reset(2);
			timer.Iniciar();
			Assert.True(ticks.Wait(Espera));
			Assert.Equal(0UL, timer.Tempo);
		}

		[Fact]
		public void ResetarZeroesTempoAndGoesOn()
		{
			CountdownEvent ticks = new CountdownEvent(3);
			MeuTimer timer = this.Novo(ticks);
			timer.Interval = 100;
			timer.Iniciar();
			Assert.True(ticks.Wait(Espera));
			timer.Resetar();
			Assert.True(timer.Tempo <= 100UL);
			ticks.Reset(2);
			Assert.True(ticks.Wait(Espera));
			Assert.True(timer.Executando);
		}

		[Fact]
		public void ThrowingHandlerStopsNoTick()
		{
			CountdownEvent ticks = new CountdownEvent(3);
			MeuTimer timer = this.Novo(ticks);
			// This handler is added after the counting one, so the counter only reaches zero if
			// ticks go on despite the exception.
			timer.Ticked += delegate { throw new InvalidOperationException(); };
			timer.Iniciar();
			Assert.True(ticks.Wait(Espera));
		}

		[Fact]
		public void DisposingContainerStopsAndDropsHandlers()
		{
			CountdownEvent ticks = new CountdownEvent(1);
			MeuTimer timer = this.Novo(ticks);
			timer.Iniciar();
			this.container.Dispose();
			Assert.False(timer.Executando);
			// Reset puts the count back to its initial 1, and it should stay there.
			ticks.Reset();
			timer.Iniciar();
			// A Tempo of 60 means three 20 ms ticks ran after Dispose without calling the handler
			// that Novo attached.
			bool ticked = SpinWait.SpinUntil(() => timer.Tempo >= 60UL, Espera);
			timer.Parar();
			Assert.True(ticked);
			Assert.Equal(1, ticks.CurrentCount);
		}
	}
}

/*
 * Runs a MeuTimer from the command line: it prints Tempo on each tick, calls Resetar partway
 * through, then stops the timer and prints its final state.
 */
using System;
using System.ComponentModel;
using System.Threading;
using meuTimer;

namespace exemplo
{
	public class Exemplo
	{
		// Usage: exemplo.exe [interval in ms, 250 by default]
		public static void Main(string[] args)
		{
			Container container = new Container();
			MeuTimer timer = new MeuTimer(container);
			timer.Interval = (args.Length > 0) ? int.Parse(args[0]) : 250;
			timer.ContarTempo = true;
			timer.Ticked += delegate(object sender, MeuTimer.EventoTicked e)
			{
				Console.WriteLine("Tempo: " + e.Tempo);
			};
			timer.Iniciar();
			// Waits four and a half intervals, which is 1125 ms at the default 250.
			Thread.Sleep((timer.Interval * 9) / 2);
			Console.WriteLine("Resetar");
			timer.Resetar();
			Thread.Sleep((timer.Interval * 7) / 2);
			timer.Parar();
			Console.WriteLine("Executando: " + timer.Executando + ", Tempo: " + timer.Tempo);
			container.Dispose();
		}
	}
}

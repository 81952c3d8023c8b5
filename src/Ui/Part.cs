/*
 * Base for every drawn part, ticked by Plugin each frame through SafeTick. Wanted is asked first,
 * and PartPolicy turns its answer and Failed into run or stop. Restore runs when a running part
 * must stop, and Tick runs while the part runs. Any exception from these goes to Fail, which sets
 * Failed and calls Restore.
 */
using System;
using System.Collections.Generic;
using RuneChartUI.Core;

namespace RuneChartUI.Ui
{
    // One drawn part of the UI. A part that throws gives the game's own UI back for the rest of the run and
    // the others keep working; the failure is logged once per part.
    internal abstract class Part
    {
        private bool _running;

        public abstract string Name { get; }
        public bool Failed { get; private set; }

        public void SafeTick()
        {
            bool wanted;
            try { wanted = Wanted(); }
            catch (Exception exception) { Fail(exception); return; }

            bool run = PartPolicy.ShouldRun(wanted, Failed);
            bool stop = PartPolicy.MustRestore(_running, run);
            _running = run;

            if (stop)
            {
                try { Restore(); }
                catch (Exception exception) { Fail(exception); }
            }
            // A running part ticks every frame, so the game's own UI stays hidden while it is shown.
            if (!run) return;
            try { Tick(); }
            catch (Exception exception) { Fail(exception); }
        }

        protected abstract bool Wanted();
        protected abstract void Tick();
        protected abstract void Restore();

        /// <summary>
        /// Static and keyed by Name, so the once-only log holds across instances. Two parts with
        /// the same name would share one entry.
        /// </summary>
        private static readonly HashSet<string> Logged = new HashSet<string>();

        private void Fail(Exception exception)
        {
            Failed = true;
            if (PartPolicy.LogOnce(Logged, Name)) Plugin.Log.LogWarning($"{Name} stopped and the game's own UI is back for this game: {exception}");
            // A Restore that throws here is only logged, so Fail does not call itself again.
            try { Restore(); }
            catch (Exception restoreException) { Plugin.Log.LogWarning($"{Name} could not give the game its UI back: {restoreException.Message}"); }
        }
    }
}

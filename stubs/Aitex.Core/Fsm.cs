// Stand-in for the runtime framework's state machines (Aitex.Core.RT.Fsm): each machine runs on its
// own thread, handles posted messages in order and ticks when idle.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Aitex.Core.RT.Log;

namespace Aitex.Core.RT.Fsm
{
    /// <summary>
    /// Framework messages; their values stay clear of the machines' own message enums.
    /// </summary>
    public enum FSM_MSG
    {
        TIMER = 10000,
        NONE,
    }

    public interface IEntity
    {
    }

    public class StateMachine
    {
        private class Route
        {
            public Func<object[], bool> Action;
            public int To;
        }

        private readonly Dictionary<(int, int), Route> _transitions = new Dictionary<(int, int), Route>();
        private readonly Dictionary<int, Route> _anyState = new Dictionary<int, Route>();
        private readonly Dictionary<int, string> _names = new Dictionary<int, string>();
        private readonly BlockingCollection<(int, object[])> _queue = new BlockingCollection<(int, object[])>();
        private readonly string _name;
        private readonly int _interval;
        private volatile int _state;

        public StateMachine(string name, int initialState, int interval)
        {
            _name = name;
            _state = initialState;
            _interval = interval;
        }

        public int State
        {
            get { return _state; }
        }

        public void MapState(int state, string name)
        {
            _names[state] = name;
        }

        public bool FindTransition(int state, int msg)
        {
            lock (_transitions)
            {
                return _transitions.ContainsKey((state, msg)) || _anyState.ContainsKey(msg);
            }
        }

        public void PostMsg(int msg, params object[] args)
        {
            _queue.Add((msg, args));
        }

        internal void AddTransition(int from, int msg, Func<object[], bool> action, int to)
        {
            lock (_transitions)
            {
                _transitions[(from, msg)] = new Route { Action = action, To = to };
            }
        }

        internal void AddAnyStateTransition(int msg, Func<object[], bool> action, int to)
        {
            lock (_transitions)
            {
                _anyState[msg] = new Route { Action = action, To = to };
            }
        }

        internal void Start()
        {
            var thread = new Thread(Run) { Name = _name, IsBackground = true };
            thread.Start();
        }

        private void Run()
        {
            while (true)
            {
                if (_queue.TryTake(out var item, _interval))
                    Handle(item.Item1, item.Item2);
                else if (FindTransition(_state, (int)FSM_MSG.TIMER))
                    Handle((int)FSM_MSG.TIMER, null);
                else
                    Handle((int)FSM_MSG.NONE, null);
            }
        }

        private void Handle(int msg, object[] args)
        {
            Route route;
            lock (_transitions)
            {
                if (!_transitions.TryGetValue((_state, msg), out route))
                    _anyState.TryGetValue(msg, out route);
            }
            if (route == null)
                return;
            try
            {
                if (route.Action(args))
                {
                    int from = _state;
                    _state = route.To;
                    if (route.To != from)
                        Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [FSM] {_name}: {StateName(from)} -> {StateName(route.To)}");
                }
            }
            catch (Exception ex)
            {
                LOG.Error(_name + ": " + ex);
            }
        }

        private string StateName(int state)
        {
            return _names.TryGetValue(state, out var name) ? name : state.ToString();
        }
    }

    public class Entity
    {
        protected StateMachine fsm;

        protected bool Running { get; set; }

        protected virtual bool Init()
        {
            return true;
        }

        /// <summary>
        /// Builds the machine's transitions and starts its thread.
        /// </summary>
        public void Initialize()
        {
            Init();
            fsm.Start();
        }

        protected void Transition<TState, TMsg>(TState from, TMsg msg, Func<object[], bool> action, TState to)
        {
            fsm.AddTransition(Convert.ToInt32(from), Convert.ToInt32(msg), action, Convert.ToInt32(to));
        }

        protected void AnyStateTransition<TState, TMsg>(TMsg msg, Func<object[], bool> action, TState to)
        {
            fsm.AddAnyStateTransition(Convert.ToInt32(msg), action, Convert.ToInt32(to));
        }
    }
}

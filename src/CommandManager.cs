using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class CommandManager : SingletonBehaviour<CommandManager>
{
	private bool _instantExecution;

	private Queue<Command> _commands = new Queue<Command>();
	
	public UnityEvent onCommandComplete = new UnityEvent();
	public UnityEvent onCommandStart = new UnityEvent();

	private Command _currentCommand;
	private Command _lastCommandExecuted;
	
	public bool IsCurrentlyExecuting { get { return _currentCommand != null; } }
	public bool InstantExecution { get { return _currentCommand != null && _currentCommand.InstantExecution || _instantExecution || DebugOptions.DisableAnimations; } }
	public Command LastCommandExecuted { get { return _lastCommandExecuted; } }
	
	#if DEBUG
	
	public struct EventRecord
	{
		private string _message;
		private string _stackTrace;
		private Object _context;
		private LogLevel _logLevel;

		public EventRecord(string message, string stacktrace, Object context, LogLevel logLevel)
		{
			_message = message;
			_stackTrace = stacktrace;
			_context = context;
			_logLevel = logLevel;
		}

		public LogLevel LogLevel { get { return _logLevel; } }
		public string Message { get { return _message; } }
		public string StackTrace { get { return _stackTrace; } }
		public Object Context { get { return _context; } }

		public void Log()
		{
			Debug.Log(_message + _stackTrace, _context);
		}

		public string GetLogLines()
		{
			return _message + _stackTrace;
		}
	}
	
	private List<EventRecord> _eventLogList = new List<EventRecord>();
	
	private RollingStack<EventRecord> _eventLog = new RollingStack<EventRecord>(1000);

	public List<EventRecord> EventLogs
	{
		get
		{
			_eventLog.CopyTo(_eventLogList, 0); 
			return _eventLogList;
		}
	}
	#endif

	public List<Command> Commands { get { return new List<Command>(_commands); } }
	
	void Start()
	{
		StartCoroutine(ExecutionRoutine());
	}
	
	public void RemoveCommand(Command command)
	{
		if(command == null)
		{
			return;
		}
		
		List<Command> commands = new List<Command>(_commands);
		commands.RemoveAll((Command c) => { return c == command; });
		
		_commands.Clear();
		commands.ForEach((Command c) => { _commands.Enqueue(c); });
	}

	public void AddCommand(Command command, Player player)
	{
		RecordCommand(command, player);
		TargetableUnitActionCommand targetableCommand = command as TargetableUnitActionCommand;
		if(targetableCommand != null)
		{
			TargetableUnitAction unitAction = targetableCommand.UnitAction;
			if(player.IsHuman)
			{
				if( (player as HumanPlayer).TrySpendPoliticalPoints(unitAction.GetPoliticalPointsCost(targetableCommand.Target), 
					unitAction.PoliticalPointsCause, 
					unitAction.PoliticalPointsAllowDeficitSpend, 
					unitAction.Unit))
				{
					targetableCommand.UnitAction.ApplyCost();
					_commands.Enqueue(command);
				}
			}
			else
			{
				targetableCommand.UnitAction.ApplyCost();
				_commands.Enqueue(command);
			}
		}
		else
		{
			SelfTargetingUnitActionCommand selfTargetingCommand = command as SelfTargetingUnitActionCommand;
			if(selfTargetingCommand != null)
			{
				SelfTargetingUnitAction unitAction = selfTargetingCommand.UnitAction;
				if(player is HumanPlayer)
				{
					if( (player as HumanPlayer).TrySpendPoliticalPoints(unitAction.GetPoliticalPointsCost(), 
					unitAction.PoliticalPointsCause, 
					unitAction.PoliticalPointsAllowDeficitSpend, 
					null))
					{
						selfTargetingCommand.UnitAction.ApplyCost();
						_commands.Enqueue(command);
					}
				}
				else
				{
					selfTargetingCommand.UnitAction.ApplyCost();
					_commands.Enqueue(command);
				}
			}
			else
			{
				_commands.Enqueue(command);
			}
		}

		if(_currentCommand == null && _commands.Count > 0)
		{
			_currentCommand = _commands.Peek();
		}
	}

	public void InterruptCurrentCommand()
	{
		// Clear the current command so a new one is applied
		_currentCommand = null;
	}

	public bool HasActionCommand(Unit unit)
	{
		List<Command> commands = Commands;
		if(_currentCommand is UnitActionCommand)
		{
			UnitActionCommand currentUnitCommand = _currentCommand as UnitActionCommand;
			if(currentUnitCommand.Unit == unit)
			{
				return true;
			}
		}
		
		foreach(Command command in commands)
		{
			if(command != null && command is UnitActionCommand)
			{
				UnitActionCommand unitCommand = command as UnitActionCommand;
				if(unitCommand.Unit == unit)
				{
					return true;
				}
				
				Debug.Log(unitCommand);
			}
		}
		
		return false;
	}

	public bool HasTargetActionCommand(Unit unit, ITargetable target)
	{
		List<Command> commands = Commands;
		foreach(Command command in commands)
		{
			if(command != null && command is TargetableUnitActionCommand)
			{
				TargetableUnitActionCommand targetCommand = command as TargetableUnitActionCommand;
				if(targetCommand != null && targetCommand.Unit == unit && targetCommand.Target == target)
				{
					return true;
				}
			}
		}
		
		return false;
	}
	
	void Update()
	{
		#if DEBUG
		if(Runtime.IsDebug && Keyboard.GetKey(KeyCode.LeftShift) && Keyboard.GetKeyDown(KeyCode.C))
		{
			PrintCommandLogs();
		}
		#endif
	}

	void SaveLogFile()
	{
		#if DEBUG
		string saveFolder = Application.dataPath + "/../Logs";
		if(!System.IO.Directory.Exists(saveFolder))
		{
			System.IO.Directory.CreateDirectory(saveFolder);
		}
		
		string saveFileName = "A11 " + System.DateTime.Now.ToString("yy-MM-dd HH-mm-ss");

		using(System.IO.StreamWriter fileWriter = new System.IO.StreamWriter(saveFolder + "/" + saveFileName + ".log"))
		{
			// Iterate the logs in reverse so that they are printed in the correct order
			for(int j = _eventLog.Count - 1; j >= 0; j--)
			{
				fileWriter.WriteLine(_eventLog[j].GetLogLines() + "\n");
			}
		}
		
		Debug.Log("Log File Created: " + saveFolder + "/" + saveFileName + ".log");
		#endif
	}
	
	[ContextMenu("Print Command Logs")]
	void PrintCommandLogs()
	{
		PrintLogs(EnumMask.GetMask<LogLevel>(LogLevel.Command));
	}
	
	[ContextMenu("Print Event Logs")]
	void PrintEventLogs()
	{
		PrintLogs(EnumMask.GetMask<LogLevel>(LogLevel.Command, LogLevel.BigEvent, LogLevel.UnitMission));
	}
	
	[ContextMenu("Print Verbose Logs")]
	void PrintVerboseLogs()
	{
		PrintLogs((LogLevel)EnumMask.Everything);
	}

	public void PrintLogs(LogLevel logLevelMask)
	{
		#if DEBUG
		// Iterate the logs in reverse so that they are printed in the correct order
		for(int i = _eventLog.Count - 1; i >= 0; i--)
		{
			if(EnumMask.Contains(logLevelMask, _eventLog[i].LogLevel))
			{
				_eventLog[i].Log();
			}
		}
		#endif
	}

	IEnumerator ExecutionRoutine()
	{
		yield return null;
		
		while(true)
		{
			if(_commands.Count > 0)
			{
				while(_commands.Count > 0)
				{
					_currentCommand = _commands.Dequeue();
					if(_currentCommand.IsValid())
					{
						onCommandStart.Invoke();
						yield return StartCoroutine(_currentCommand.ExecutionRoutine());
						onCommandComplete.Invoke();
						
						_lastCommandExecuted = _currentCommand;
					}
				}
				
				// Remove slated actions after we've had a chance to generate our cost overlays
				SingletonBehaviour<PlayerManager>.Instance.CurrentPlayer.OnCommandsComplete();
			}
			
			// Clear the current command so a new one is applied
			_currentCommand = null;
			
			yield return null;
		}
	}

	public Coroutine WaitForExecution()
	{
		return StartCoroutine(WaitForExecutionRoutine());
	}
	
	public void SetInstantExecution(bool instant)
	{
		_instantExecution = instant;
	}
	
	public bool GetInstantExecution()
	{
		return _instantExecution;
	}

	IEnumerator WaitForExecutionRoutine()
	{
		while(IsCurrentlyExecuting)
		{
			yield return null;
		}
	}
	
	[System.Diagnostics.Conditional("DEBUG")]
	public void LogEvent(string message, LogLevel logLevel, Object context = null) 
	{
		#if DEBUG
		string stackTrace = System.Environment.StackTrace;
		
		//Log with name
		stackTrace = stackTrace.Substring(stackTrace.IndexOf("CommandManager.LogEvent"));
		stackTrace = stackTrace.Substring(stackTrace.IndexOf(System.Environment.NewLine) + 1);
		
		_eventLog.Push(new EventRecord(message, stackTrace, context, logLevel));
		#endif
	}
	
	[System.Diagnostics.Conditional("DEBUG")]
	void RecordCommand(Command command, Object context)
	{
		#if DEBUG
		string stackTrace = System.Environment.StackTrace;
		
		//Log with name
		stackTrace = stackTrace.Substring(stackTrace.IndexOf("CommandManager.AddCommand"));
		stackTrace = stackTrace.Substring(stackTrace.IndexOf(System.Environment.NewLine) + 1);
		
		_eventLog.Push(new EventRecord(command.ToString(), stackTrace, context, LogLevel.Command));
		
		if(DebugOptions.LogCommands)
		{
			_eventLog[0].Log();
		}
		#endif
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ItemTest.source.other;

namespace ItemTest.source.viewmodel
{
  public class InventoryRunConfigurationViewModel : ViewModel
  {
    #region Constructors
    /// <summary>
    /// Construct the view model.
    /// </summary>
    public InventoryRunConfigurationViewModel() : base()
    {
      this.RunScenario = EInventoryRunScenario.Continuous;
      this.StartDelay = 0;
      this.OnTime = 10;
      this.OffTime = 0;
      this.TotalRuns = 1;
      this.BeepOnStart = false;

      // The step list has to exist before PowerStep is set from its smallest entry.
      this._powerStepList = this.GeneratePowerStepList();

      this.StartPower = DEFAULT_START_POWER;
      // The smallest step is 0.25. RunScenario is Continuous here, so total runs are not
      // recalculated yet.
      this.PowerStep = this._powerStepList.Min();

      // Initialize GPI option and config.
      this._gpiTriggerOptions = Enum.GetValues(typeof(GpiTriggerOption)).OfType<GpiTriggerOption>().ToList();

      GpiConfigs = new List<GpiConfig>();
      for (int i = 0; i < NUMBER_OF_GPIS; i++)
      {
        var gpiConfig = new GpiConfig();
        // A change to any GPI setting refreshes the summary text, which lists the active ports.
        gpiConfig.PropertyChanged += (sender, args) => NotifyPropertyChanged(nameof(Description));
        GpiConfigs.Add(gpiConfig);
      }

    }
    #endregion Constructors

    #region Properties
    /// <summary>
    /// Wrapper for the available inventory run scenarios.
    /// </summary>
    public Array InventoryRunScenarioOptions { get { return Enum.GetValues(typeof(EInventoryRunScenario)); } }

    /// <summary>
    /// Read/write wrapper for the inventory run scenario tested by this object.
    /// </summary>
    public EInventoryRunScenario RunScenario
    {
      get { return _runScenario; }
      set
      {
        SetWithNotify(ref _runScenario, value, nameof(RunScenario), nameof(Description));
        if (value == EInventoryRunScenario.MarginTest)
        {
          // Entering the margin test mode overwrites TotalRuns with the count from the power
          // range, replacing any value the user entered.
          TotalRuns = CalculateTotalRuns(StartPower, EndPower, PowerStep);
        }
      }
    }
    /// <summary>
    /// Read only wrapper for the description.
    /// </summary>
    public string Description
    {
      get
      {
        StringBuilder sb = new StringBuilder(_runScenario.ToString().AddSpaceBetweenCapitalLetters());
        var timingPart = $"Delay {StartDelay}s, On {OnTime}s, Off {OffTime}s";
        switch (RunScenario)
        {
          case EInventoryRunScenario.Timed:
            sb.AppendFormat(" ({0}, Runs {1})", timingPart, TotalRuns);
            break;
          case EInventoryRunScenario.MarginTest:
            sb.AppendFormat(" ({0}, Power {1}dBm)", timingPart, CurrentPower);
            break;
          case EInventoryRunScenario.GPITriggered:
            var gpiSummary = getGpiDescription();
            sb.Append(gpiSummary);
            break;
          default: // EInventoryRunScenario.Continuous
            break;
        }

        return sb.ToString();
      }
    }

    private string getGpiDescription()
    {
      StringBuilder gpiSb = new StringBuilder();
      for (int i = 0; i < NUMBER_OF_GPIS; i++)
      {
        if (GpiConfigs[i].GpiActive)
        {
          // Ports are shown numbered from 1, while GpiConfigs is indexed from 0.
          gpiSb.AppendFormat(" Port {0}, Start Trigger: {1}, Stop Trigger: {2}", i + 1, GpiConfigs[i].GpiStartTrigger.ToString(), GpiConfigs[i].GpiStopTrigger.ToString());
        }
      }

      return gpiSb.ToString();
    }


    /// <summary>
    /// Read/write the amount of time in seconds before the run scenario starts.
    /// </summary>
    public uint StartDelay
    {
      get { return _startDelay; }
      set
      {
        // Range checks run before the field is set, so an out-of-range value throws and the old
        // value stays.
        ValidateWithinRange(nameof(StartDelay), value, MIN_VALUE_SECONDS, MAX_VALUE_SECONDS);
        SetWithNotify(ref _startDelay, value, nameof(StartDelay), nameof(Description));
      }
    }

    /// <summary>
    /// Read/write the period before RF is automatically shut off
    /// then back on for a "Timed" inventory run scenario.
    /// </summary>
    public uint OnTime
    {
      get { return _onTime; }
      set
      {
        // The on time must be at least 1 second, unlike the delay and off time, which may be 0.
        ValidateWithinRange(nameof(OnTime), value, 1, MAX_VALUE_SECONDS);
        SetWithNotify(ref _onTime, value, nameof(OnTime), nameof(Description));
      }
    }

    /// <summary>
    /// Read/write the period replacing RF at the end of the OnTime.
    /// </summary>
    public uint OffTime
    {
      get { return _offTime; }
      set
      {
        ValidateWithinRange(nameof(OffTime), value, MIN_VALUE_SECONDS, MAX_VALUE_SECONDS);
        SetWithNotify(ref _offTime, value, nameof(OffTime), nameof(Description));

      }
    }

    /// <summary>
    /// Read/write the number of times to go through the scenario.
    /// </summary>
    public uint TotalRuns
    {
      get { return _totalRuns; }
      set
      {
        ValidateWithinRange(nameof(TotalRuns), value, 1, MAX_TOTAL_RUNS);
        SetWithNotify(ref _totalRuns, value, nameof(TotalRuns), nameof(Description));
      }
    }

    /// <summary>
    /// Validates the value to be within range
    /// </summary>
    /// <param name="propertyName">name of the property to be validated</param>
    /// <param name="valueToTest">value of the property to be validated</param>
    /// <param name="minValue">minimum allowed value</param>
    /// <param name="maxValue">maximum allowed value</param>
    private void ValidateWithinRange(string propertyName, uint valueToTest, uint minValue, uint maxValue)
    {
      if (valueToTest < minValue || valueToTest > maxValue)
      {
        throw new ArgumentOutOfRangeException(String.Format("{0} must be between {1} and {2}.", propertyName.AddSpaceBetweenCapitalLetters(), minValue, maxValue));
      }
    }


    /// <summary>
    /// Read/write wrapper for whether to beep at the beginning of the run scenario in this object.
    /// </summary>
    public bool BeepOnStart
    {
      get { return _beepOnStart; }
      set { SetWithNotify(ref _beepOnStart, value, nameof(BeepOnStart), "State"); }
    }

    /// <summary>
    /// A wrapper for the maximum power index as determined by the scanner.
    /// </summary>
    public uint MaxPowerIndex
    {
      get { return this._maxPowerIndex; }
      set
      {
        this._maxPowerIndex = value;
        this.PowerList = GeneratePowerList(value);

        if (this.EndPower == 0.0)
        {
          // The end power defaults to the top of the power list, and only while it is still 0.0.
          // For 81 levels: 10.0 + 80 × 0.25 = 30.0.
          this.EndPower = ReaderUtilities.POWER_MINIMUM_DBM + ((this._maxPowerIndex - 1) * ReaderUtilities.POWER_STEP_DBM);
        }
        this.NotifyPropertyChanged(nameof(MaxPowerIndex));
      }
    }

    /// <summary>
    /// Read/write wrapper for the power list.
    /// </summary>
    public List<double> PowerList
    {
      get { return this._powerList; }
      private set
      {
        this._powerList = value;
        this.NotifyPropertyChanged(nameof(PowerList));
      }
    }

    /// <summary>
    /// Read/write wrapper for the start power.
    /// </summary>
    public double StartPower
    {
      get { return this._startPower; }
      set
      {
        this.SetWithNotify(ref this._startPower, value, nameof(StartPower), nameof(Description));
        if (RunScenario == EInventoryRunScenario.MarginTest)
        {
          TotalRuns = CalculateTotalRuns(StartPower, EndPower, PowerStep);
        }
      }
    }

    /// <summary>
    /// Read/write wrapper for the end power.
    /// </summary>
    public double EndPower
    {
      get { return this._endPower; }
      set
      {
        this.SetWithNotify(ref this._endPower, value, nameof(EndPower), nameof(Description));
        if (RunScenario == EInventoryRunScenario.MarginTest)
        {
          TotalRuns = CalculateTotalRuns(StartPower, EndPower, PowerStep);
        }
      }
    }

    /// <summary>
    /// Read/write wrapper for the current power.
    /// </summary>
    public double CurrentPower
    {
      get { return this._currentPower; }
      set { this.SetWithNotify(ref this._currentPower, value, nameof(CurrentPower), nameof(Description)); }
    }

    /// <summary>
    /// Read wrapper for the power step list.
    /// </summary>
    public List<double> PowerStepList { get { return _powerStepList; } }

    /// <summary>
    /// Read/write wrapper for the power step.
    /// </summary>
    public double PowerStep
    {
      get { return this._powerStep; }
      set
      {
        this.SetWithNotify(ref this._powerStep, value, nameof(PowerStep), nameof(Description));
        if (RunScenario == EInventoryRunScenario.MarginTest)
        {
          TotalRuns = CalculateTotalRuns(StartPower, EndPower, PowerStep);
        }
      }
    }

    /// <summary>
    /// Read/write wrapper for the GPI trigger options.
    /// </summary>
    public List<GpiTriggerOption> GpiTriggerOptions
    {
      get { return _gpiTriggerOptions; }
      private set
      {
        _gpiTriggerOptions = value;
        this.NotifyPropertyChanged(nameof(GpiTriggerOptions));
      }
    }

    /// <summary>
    /// Read/write wrapper for the GPI configs.
    /// </summary>
    public List<GpiConfig> GpiConfigs { get; set; }

    #endregion Properties

    #region Methods
    /// <summary>
    /// Sets the maximum power index to the lowest of the readers', so that every reader can run
    /// each listed power. While a reader's power table is not read yet (index 0), it stays as it is.
    /// </summary>
    /// <param name="readers">The readers that run.</param>
    public void SetMaxPowerIndex(IEnumerable<ReaderConfiguration> readers)
    {
      uint lowest = readers.Select(reader => reader.MaxPowerIndex).DefaultIfEmpty(0u).Min();
      if (lowest > 0)
      {
        this.MaxPowerIndex = lowest;
      }
    }

    /// <summary>
    /// Generates the selectable power levels, starting at 10 dBm in 0.25 dBm steps.
    /// </summary>
    /// <param name="maxPowerIndex">The number of power levels.</param>
    /// <returns>The list of power levels.</returns>
    private List<double> GeneratePowerList(uint maxPowerIndex)
    {
      // Level n is 10.0 + n × 0.25, so 4 levels give 10.0, 10.25, 10.5, 10.75.
      return new List<double>(Enumerable.Range(0, (int)maxPowerIndex).Select(index => ReaderUtilities.POWER_MINIMUM_DBM + index * ReaderUtilities.POWER_STEP_DBM));
    }

    /// <summary>
    /// Generates the selectable power steps, from 0.25 dBm to 5 dBm.
    /// </summary>
    /// <returns>The list of power steps.</returns>
    private List<double> GeneratePowerStepList()
    {
      List<double> powerStepList = new List<double>();
      // Twenty steps, from 0.25 to 5.0 in increments of 0.25.
      powerStepList.AddRange(Enumerable.Range(0, 20).Select(index => (1 + index) * ReaderUtilities.POWER_STEP_DBM));
      return powerStepList;
    }

    /// <summary>
    /// Calculates the number of total runs.
    /// </summary>
    /// <param name="startPower">The start power.</param>
    /// <param name="endPower">The end power.</param>
    /// <param name="powerStep">The power step.</param>
    /// <returns>The number of total runs.</returns>
    public static uint CalculateTotalRuns(double startPower, double endPower, double powerStep)
    {
      uint totalRuns = 1;
      if (powerStep > 0)
      {
        // The range is counted in either direction and rounded down, with the first level
        // included. From 29.0 to 30.0 in 0.25 steps that is 1.0 / 0.25 + 1 = 5 runs. A zero or
        // negative step gives 1.
        totalRuns = (uint)(Math.Abs(endPower - startPower) / powerStep) + 1;

      }

      return totalRuns;
    }
    #endregion Methods

    #region Fields
    private EInventoryRunScenario _runScenario;
    private uint _startDelay;
    private uint _onTime;
    private uint _offTime;
    private uint _totalRuns;
    private bool _beepOnStart;
    private uint _maxPowerIndex;
    private List<double> _powerList;
    private double _startPower;
    private double _endPower;
    private double _currentPower;
    private List<double> _powerStepList;
    private double _powerStep;
    private List<GpiTriggerOption> _gpiTriggerOptions;

    private const int NUMBER_OF_GPIS = 4;
    private const uint MIN_VALUE_SECONDS = 0;
    /// <summary>
    /// Whole seconds in uint.MaxValue milliseconds, which is 4294967 seconds.
    /// </summary>
    internal static readonly uint MAX_VALUE_SECONDS = (uint)TimeSpan.FromMilliseconds(uint.MaxValue).TotalSeconds;
    internal static readonly uint MAX_TOTAL_RUNS = 1000;
    private static readonly double DEFAULT_START_POWER = 29.0;
    #endregion Fields
  }
}

/*
 * Shows a finished job's details by reading its completed steps when the view is shown. The
 * constructor stores the job, and OnShow then calls BindData. BindData walks the completed steps
 * in the order GetJobSteps returns them and copies values from each matching step interface or
 * step type into bindable properties, so a later matching step overwrites an earlier one. Each
 * weight step also fills the next of five pack depot slots through SetPackDepot. The packing time
 * is measured from the begin-packing step to the seal-locked step.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Contracts.Enumerations.Mobile;
using Contracts.Interfaces;
using Contracts.Models.Mobile;
using Common.ViewModels;
using Mobile.Views;
using Xamarin.Forms;

namespace Mobile.ViewModels
{
  public class CompletedJobDetailViewModel : BaseViewModel
  {
    /// <summary>
    /// Source of every value shown; a null job leaves all other properties at their defaults.
    /// </summary>
    public JobModel Job
    {
      get => Get<JobModel>();
      private set => Set(value);
    }

    public CompletedJobDetailViewModel(IView view, JobModel job) : base(view)
    {
      Job = job;
    }

    public string ContainerNumber
    {
      get => Get<string>();
      private set => Set(value);
    }

    public string SealNumber
    {
      get => Get<string>();
      private set => Set(value);
    }

    public decimal Tare
    {
      get => Get<decimal>();
      private set => Set(value);
    }

    public string TemperatureDevice
    {
      get => Get<string>();
      private set => Set(value);
    }

    public DateTime ArrivedAtTerminal
    {
      get => Get<DateTime>();
      private set => Set(value);
    }

    public string TotalTime
    {
      get => Get<string>();
      private set => Set(value);
    }

    public decimal TotalWeight
    {
      get => Get<decimal>();
      private set => Set(value);
    }

    public UploadModel WeighbridgeCertificate
    {
      get => Get<UploadModel>();
      private set => Set(value);
    }

    public string PackDepot1Label
    {
      get => Get<string>();
      private set => Set(value);
    }

    public decimal PackDepot1Weight
    {
      get => Get<decimal>();
      private set => Set(value);
    }

    public string PackDepot2Label
    {
      get => Get<string>();
      private set => Set(value);
    }

    public decimal PackDepot2Weight
    {
      get => Get<decimal>();
      private set => Set(value);
    }

    public string PackDepot3Label
    {
      get => Get<string>();
      private set => Set(value);
    }

    public decimal PackDepot3Weight
    {
      get => Get<decimal>();
      private set => Set(value);
    }

    public string PackDepot4Label
    {
      get => Get<string>();
      private set => Set(value);
    }

    public decimal PackDepot4Weight
    {
      get => Get<decimal>();
      private set => Set(value);
    }   

    public string PackDepot5Label
    {
      get => Get<string>();
      private set => Set(value);
    }

    public decimal PackDepot5Weight
    {
      get => Get<decimal>();
      private set => Set(value);
    }   

    public decimal? WeighbridgeWeight
    {
      get => Get<decimal?>();
      private set => Set(value);
    }

    /// <summary>
    /// Values set here overwrite those from any earlier run, while properties not matched again
    /// keep their old values.
    /// </summary>
    protected override async Task OnShow()
    {
      await base.OnShow();

      await BindData();
    }

    private async Task BindData()
    {
      if (Job != null)
      {
        // Start and end of packing; if several steps match, the last one in step order wins, and a
        // missing CompletedDate leaves the time unset.
        DateTimeOffset? firstStepTimeStamp = null;
        DateTimeOffset? lastStepTimeStamp = null;
        // Counts weight steps seen so far; it is pre-incremented, so the first weight step goes to
        // depot 1.
        var packDepots = 0;

        // Only completed steps count; the checks below are independent, so one step can set
        // several properties.
        Job.GetJobSteps().Where(x => x.Completed).ToList().ForEach(step =>
        {
          // container number
          if (step is IJobStepDetailHasContainerNumber containerNumberStep)
            ContainerNumber = containerNumberStep.ContainerNumber;

          // seal number
          if (step is IJobStepDetailHasSealNumber sealNumberStep)
            SealNumber = sealNumberStep.SealNumber;

          // tare
          if (step is IJobStepDetailHasTare tareStep)
            Tare = tareStep.Tare;

          // total weight
          if (step is IJobStepDetailHasContainerWeight totalWeightStep)
          {
            // Tare is read after any tare from this or earlier steps, so a tare step later in
            // order is not added. Example: Tare 2200 and weight 18450.456 with
            // IncludesContainerWeight false gives 20650.456, rounded to 20650.46; with it true the
            // result is 18450.46.
            TotalWeight = Math.Round(totalWeightStep.IncludesContainerWeight ? totalWeightStep.WeightExcludingContainer : Tare + totalWeightStep.WeightExcludingContainer, 2);
            // each weight step weighs the load at its pack depot, in trip order
            SetPackDepot(++packDepots, step.Name, TotalWeight);
          }

          // temperature device
          if (step is IJobStepDetailHasTemperatureRecordingDevice temperatureRecordingDeviceStep)
            TemperatureDevice = temperatureRecordingDeviceStep.TemperatureRecordingDevice;

          // pack steps
          if (step.Type == JobStepType.BeginPackingContainer)
            firstStepTimeStamp = step.CompletedDate;

          // arrived at terminal
          if (step.Type == JobStepType.ArrivedAtTerminal && step.CompletedDate.HasValue)
            ArrivedAtTerminal = step.CompletedDate.Value.ToLocalTime();

          // seal locked
          if (step.Type == JobStepType.ContainerSealLocked)
            lastStepTimeStamp = step.CompletedDate;

        });

        // time calc
        if (firstStepTimeStamp != null && lastStepTimeStamp != null)
        {
          // Example: 27 hours 5 minutes apart gives "27 hrs 5 minutes", since whole hours come
          // from TotalHours and Minutes is only the 0–59 remainder.
          var timeSpan = lastStepTimeStamp.Value.Subtract(firstStepTimeStamp.Value);
          TotalTime = $"{Math.Floor(timeSpan.TotalHours)} hrs {timeSpan.Minutes} minutes";
        }

      }  
    }

    /// <summary>
    /// Depot numbers outside 1 to 5 match no case, so a sixth or later weight step is not shown.
    /// </summary>
    private void SetPackDepot(int depot, string label, decimal weight)
    {
      switch (depot)
      {
        case 1: PackDepot1Label = label; PackDepot1Weight = weight; break;
        case 2: PackDepot2Label = label; PackDepot2Weight = weight; break;
        case 3: PackDepot3Label = label; PackDepot3Weight = weight; break;
        case 4: PackDepot4Label = label; PackDepot4Weight = weight; break;
        case 5: PackDepot5Label = label; PackDepot5Weight = weight; break;
      }
    }

    private async void ViewWeighbridgeCertificate()
    {
      
    }

    public ICommand ViewWeighbridgeCertificateCommand => CreateCommand(ViewWeighbridgeCertificate);


  }
}

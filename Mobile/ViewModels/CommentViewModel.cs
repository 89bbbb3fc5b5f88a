/*
 * Edits and saves the comment and captured details of one job step. The constructor splits the
 * stored comment into an automated template with a "||" slot and the user's text. The editor shows
 * only the user's text, and every save joins the two again with MakeFullComment before storing. On
 * show, a location lookup starts in the background while BindStep sets the visibility flags from
 * the step's concrete type and interfaces. Full saves pass through the seal-number prompt,
 * validation and command dispatch before navigating back; quick saves store the step without
 * validation or completion, and the shared binding flag holds them off while binding or saving.
 */
using System;
using Common;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Common.Events;
using Common.Services;
using Common.Validation;
using Common.ViewModels;
using Contracts;
using Contracts.Enumerations.Mobile;
using Contracts.Events.Mobile;
using Contracts.Interfaces;
using Contracts.Models.Mobile;
using Contracts.Queries;
using Xamarin.Essentials;
using ValidationResult = Common.Validation.ValidationResult;

namespace Mobile.ViewModels
{
    public class CommentViewModel : BaseViewModel
    {
        /// <summary>
        /// Id used to find the step in the job; the step itself is bound later in BindStep.
        /// </summary>
        private readonly string _stepId;
        /// <summary>
        /// Template split off the stored comment, holding "||" where the user text goes; empty when
        /// the stored comment had no bar.
        /// </summary>
        private string automatedComment = string.Empty;
        /// <summary>
        /// One shared location lookup; AquireLocation reuses it while it runs, and both save paths
        /// await it.
        /// </summary>
        private Task<string> _locationTask;
        /// <summary>
        /// True while BindStep or SaveStep runs; QuickSave's command and body both check it, so no
        /// quick save starts during binding or another save.
        /// </summary>
        private bool binding;

        /// <summary>
        /// Runs before OnShow, so from here on the step's Comment holds only the user text and the
        /// automated part waits in automatedComment. If no step has the id, the template comes from
        /// an empty comment and stays empty.
        /// </summary>
        public CommentViewModel(IView view, JobModel job,string stepId):base(view)
        {
            Job = job;
            _stepId = stepId;
           
            var step = Job.GetJobSteps().FirstOrDefault(x => x.Id == _stepId);

            var comment = step?.Comment ?? string.Empty;

            var result = MakeUserComment(comment);

            automatedComment = result.Item1;
 
            if (step!=null)
            {
                step.Comment = result.Item2;
            }
        }
        public string Title
        {
            get => Get<string>();
            set => Set(value);
        }
        public bool SealNumberUpdateRequired
        {
            get => Get<bool>();
            set => Set(value);
        }
        public bool HasNoComment
        {
            get => Get<bool>();
            set => Set(value);
        }
        public bool HasComment
        {
            get => Get<bool>();
            set => Set(value);
        }
        public bool RequireComment
        {
            get => Get<bool>();
            set => Set(value);
        }
        public bool HasSave
        {
            get => Get<bool>();
            set => Set(value);
        }
        public bool HasGpsCoordinates
        {
            get => Get<bool>();
            set => Set(value);
        }
        public bool HasTare
        {
            get => Get<bool>();
            set => Set(value);
        }
        public bool AllowCaptureTare
        {
            get => Get<bool>();
            set => Set(value);
        }
        public bool HasContainerWeight
        {
            get => Get<bool>();
            set => Set(value);
        }
        public bool HasContainerNumber
        {
            get => Get<bool>();
            set => Set(value);
        }
        public bool HasSealNumber
        {
            get => Get<bool>();
            set => Set(value);
        }
        public bool HasTemperatureRecordingDevice
        {
            get => Get<bool>();
            set => Set(value);
        }
        public string SealNumber
        {
            get => Get<string>();
            set => Set(value);
        }
        public string ConfirmSealNumber
        {
            get => Get<string>();
            set => Set(value);
        }
        public string Progress
        {
            get => Get<string>();
            set => Set(value);
        }

        public bool IncludesContainerWeight
        {
            get => Get<bool>();
            set
            {
                // Writes through to the bound step when it carries container weight, so toggling
                // this in the view changes the stored step; Set runs either way.
                var detail = Step as IJobStepDetailHasContainerWeight;
                if (detail != null)
                {
                    detail.IncludesContainerWeight = value;
                }
                Set(value);
            }
        }
        public IJobStepDetail Step
        {
            get => Get<IJobStepDetail>();
            set => Set(value);
        }
        public JobModel Job
        {
            get => Get<JobModel>();
            set => Set(value);
        }
        /// <summary>
        /// Joins user text into the template: template "(M)||*" with "late" gives "(M)|late|*". A
        /// template without "||" gets the user text prepended with a space. With no template the
        /// default "(M)|...|*" frame is used, so "late" also gives "(M)|late|*".
        /// </summary>
        private string MakeFullComment(string userComment)
        {
            if (!string.IsNullOrWhiteSpace(automatedComment))
            {
                if (automatedComment.Contains("||"))
                {
                    return automatedComment.Replace("||", "|" + userComment + "|");
                }



                return userComment + " " + automatedComment;
            }

            return "(M)|" + userComment + "|*";
        }
        /// <summary>
        /// Returns (template, user text). When SplitExact yields three pieces a, b, c, the result
        /// is ("a||c", "b"), which MakeFullComment turns back into "a|b|c". Two pieces, or more
        /// than three, keep the first two pieces as the template and give empty user text. A blank
        /// comment or one without a bar is all user text with no template.
        /// </summary>
        private (string, string) MakeUserComment(string fullComment)
        {
            //deal with exiting free text comments and automated comments
            if (!string.IsNullOrWhiteSpace(fullComment) && fullComment.Contains("|"))
            {
                var split = fullComment.SplitExact("|");
                if (split.Length == 3)
                {
                    return (split[0] + "||" + split[2], split[1]);
                }
                else if (split.Length > 1)
                {
                    return (split[0] + "||" + split[1], string.Empty);
                }
            }

            return (string.Empty, fullComment);
        }
        protected override async Task OnShow()
        {
            // The location lookup is started but not awaited, so binding goes ahead while it runs;
            // saves await it later through _locationTask.
            await base.OnShow();
            AquireLocation();
            await BindStep();
        }
        protected Task<string> AquireLocation()
        {
            // A finished lookup is replaced by a new one, so a retry after an empty result asks
            // again; a running one is shared rather than duplicated.
            if (_locationTask == null || _locationTask.IsCompleted)
            {
                _locationTask = Task.Run<string>(async () =>
                {

                    this.ToastInfoAsync("Aquiring Location");

                    var result = await this.DispatchQueryAsync<FetchLocationQuery, string>(new FetchLocationQuery());

                    // An empty location can only turn HasSave off, never on.
                    HasSave = HasSave && !string.IsNullOrEmpty(result);

                    return result;

                   
                });
            }

            return _locationTask;
        }
        /// <summary>
        /// Sets the view flags from the step found by id. Apart from SealNumberUpdateRequired and
        /// RequireComment, which are reset, flags are only switched on here. Runs synchronously and
        /// returns a completed task.
        /// </summary>
        private Task BindStep()
        {
            binding = true;
            try
            {
                var jobStepDetail = Job?.GetJobSteps().FirstOrDefault(x => x.Id == _stepId);

                if (jobStepDetail!=null)
                {
                    // Union drops duplicates and blanks are removed: pickups "A","B" with load
                    // "L1" give "A,B,L1", and a load number equal to a pickup appears once.
                    Progress  = string.Join(",",(Job.PickupLocations).Union(new[]{Job.LoadNumber})
                        .Where(x=>!string.IsNullOrWhiteSpace(x)).ToArray());

                    SealNumberUpdateRequired  = false;
                    RequireComment = false;
                    Step = jobStepDetail;

                    var title = jobStepDetail.Name + "_" + Job.LoadNumber;

                    if (!string.IsNullOrWhiteSpace(title))
                    {
                        // A 30-character title keeps only its first 25 characters.
                        Title = title.Length > 25 ? title.Substring(0, 25) : title;
                    }

                    // Exact type comparison, so subclasses of these two types take the other
                    // branch and get HasSave instead of the no-comment option.
                    if (new[] {typeof(JobStepDetailModel), typeof(LocationBasedJobStepDetail)}.Contains(jobStepDetail.GetType()))
                    {
                        HasNoComment = true;
                        HasComment = true;
                    }
                    else
                    {
                        HasSave = true;
                        HasComment = false;
                    }

                    // Also an exact type check: only this type allows tare capture, even if other
                    // steps carry a tare.
                    if (jobStepDetail.GetType() == typeof(ContainerCaptureJobStepDetailModel) )
                    {
                        AllowCaptureTare = true;
                    }
                    if ( jobStepDetail is IJobStepDetailHasContainerNumber)
                    {
                        HasContainerNumber = true;
                    }

                    if (jobStepDetail is IJobStepDetailHasContainerWeight withContainerWeight)
                    {
                        HasContainerWeight = true;
                        // Step is already set, so this setter writes the step's own value back
                        // into it.
                        IncludesContainerWeight = withContainerWeight.IncludesContainerWeight;
                    }
                    if ( jobStepDetail is IJobStepDetailHasGpsCoordinates)
                    {
                        HasGpsCoordinates = true;
                    } 

                    if (jobStepDetail is IJobStepDetailHasSealNumber withSealNumber)
                    { 
                        HasSealNumber= true;
                        SealNumber= withSealNumber.SealNumber;
                        ConfirmSealNumber = withSealNumber.ConfirmSealNumber;
                    }
                    if (jobStepDetail is IJobStepDetailHasTare)
                    {
                        HasTare = true;
                    }

                    if (jobStepDetail is IJobStepDetailHasTemperatureRecordingDevice)
                    {
                        HasTemperatureRecordingDevice = true;
                    }


                }
            }
            finally
            {
                binding = false;
            }

            return Task.CompletedTask;
        }
        public ICommand SaveCommentCommand => CreateCommand(SaveComment);
        /// <summary>
        /// Disabled while binding is true; QuickSave checks the flag again after awaiting the
        /// location.
        /// </summary>
        public ICommand QuickSaveCommand => CreateDelayedCommand(QuickSave, () => !binding);
        public ICommand NoCommentCommand => CreateCommand(NoComment);
        /// <summary>
        /// Only LoadSeal steps go through the seal flow; others run cancelAction at once. The first
        /// pass asks whether the seal changed: "No" runs cancelAction, "Yes" gives the editor back
        /// its user text and switches the page into seal-update mode with a required comment. A
        /// later pass in that mode skips the question and stores the seal numbers on the job's
        /// first seal-number step.
        /// </summary>
        private async Task PromptSealNumberChanged(Func<Task> cancelAction)
        {
            if (Step.Type == JobStepType.LoadSeal)
            {
                var answer = false;
                if (!SealNumberUpdateRequired)
                {
                    answer = await DisplayAlert("Has the seal number changed?", "Select yes to update,No to continue", "Yes", "No");
                }
                if (SealNumberUpdateRequired)
                {
                    await RaiseEventAsync(new CommandDispatched
                    {
                        Command = new JobStepSavedEvent()
                    });
                    // The first step in the job with seal numbers, which need not be the step
                    // being edited, receives the new values and the joined comment.
                    var step = Job.GetJobSteps().Where(x => typeof(IJobStepDetailHasSealNumber)
                        .IsAssignableFrom(x.GetType())).Select(x => (IJobStepDetailHasSealNumber)x).FirstOrDefault();

                    step.SealNumber = SealNumber;
                    step.ConfirmSealNumber = ConfirmSealNumber;
                    step.Comment = Step.Comment;

                    var results = await ValidateAsync(step);

                    // Valid: that step is stored, then cancelAction, the full save, runs. Invalid:
                    // the user text is restored and the errors are raised without saving.
                    if (!results.Any())
                    {
                        await UpdateJobStep(step);
                        await cancelAction();

                    }
                    else
                    {
                        Step.Comment = MakeUserComment(Step.Comment).Item2;
                        await RaiseEventAsync(new CommandValidationError
                        {
                            Command = new JobStepSavedEvent(),
                            Results = results
                        });
                    }
                
                }

                // In seal-update mode the mode flags below are applied again after every pass, not
                // only after "Yes".
                if (!answer && !SealNumberUpdateRequired)
                {
                    await cancelAction();
                }
                else
                {
                    if (answer)
                    {
                        // Nothing was saved on this answer, so the editor gets the user text back.
                        Step.Comment = MakeUserComment(Step.Comment).Item2;
                    }
                    SealNumberUpdateRequired = true;
                    HasComment = true;
                    RequireComment = true;
                    HasSealNumber = true;
                    HasNoComment = false;
                    HasSave = true;
                }

            }
            else
            {
                await cancelAction();
            }
        }
        /// <summary>
        /// Container and weight capture steps replace the typed comment with their captured values
        /// joined by ", ", so tare 2200 and weight 18000 give "2200, 18000". The result is trimmed
        /// and joined to the template before the seal prompt and full save.
        /// </summary>
        private async void SaveComment()
        {
            if (Step is ContainerCaptureJobStepDetailModel detail)
            {
                Step.Comment = $"{detail.ContainerNumber}, {detail.SealNumber}, {detail.Tare}, {detail.TemperatureRecordingDevice}";
            }

            if (Step is WeightCaptureJobStepDetailModel weightDetail)
            {
                Step.Comment = $"{weightDetail.Tare}, {weightDetail.WeightExcludingContainer}";
            }
            Step.Comment = MakeFullComment((Step.Comment ?? "").Trim());

            await PromptSealNumberChanged(() => SaveStep(true));


        }

        /// <summary>
        /// The stored copy gets the automated part joined again, and the editor then gets the user
        /// text back, unless it was changed meanwhile. The location is awaited first, so the joined
        /// text is held only while the step is stored; a save that started meanwhile stores it.
        /// </summary>
        private async void QuickSave()
        {
            await _locationTask;
            if (binding)
                return;
            var comment = Step.Comment;
            // With no template the comment is stored as typed, not wrapped in the default frame.
            var fullComment = string.IsNullOrWhiteSpace(automatedComment) ? comment : MakeFullComment(comment ?? string.Empty);
            Step.Comment = fullComment;
            // Returns without storing when the step already has a completed date.
            await SaveStep(false);
            if (Step.Comment == fullComment)
                Step.Comment = comment;

        }
        /// <summary>
        /// Stores the template with an empty slot, such as "(M)||*", then follows the same seal
        /// prompt and full save as SaveComment.
        /// </summary>
        private async void NoComment()
        {
            Step.Comment = MakeFullComment(string.Empty);

            await PromptSealNumberChanged(() => SaveStep(true));

        }


        /// <summary>
        /// complete true is a full save with validation, completion stamp, dispatch and navigation
        /// back; false stores the step as is and never marks it complete.
        /// </summary>
        private async Task SaveStep(bool complete)
        {
            if (!complete)
            {
                // Quick saves leave already completed steps untouched.
                if (Step.CompletedDate != null)
                {
                    return;
                }
            }

            // Holds off QuickSave until this save finishes.
            binding = true;

            IEnumerable<IValidationResult> validation =new List<ValidationResult>(); 

            // Seal numbers are edited on the view model, so they are copied into the step before
            // validation and storage.
            if (Step is IJobStepDetailHasSealNumber haSealNumber)
            {
                haSealNumber.SealNumber = SealNumber;
                haSealNumber.ConfirmSealNumber = ConfirmSealNumber;
            }

            await this.RaiseEventAsync(new CommandDispatched
            {
                Command = new JobStepSavedEvent()
            });

            Step.DeviceGpsLocation = await _locationTask;

            if (complete)
            {
                // A null location after the first lookup starts a fresh one, since the finished
                // task is not reused.
                if (Step.DeviceGpsLocation == null)
                {
                    Step.DeviceGpsLocation = await AquireLocation();
                }

                // Without a location the validation asks for location services.
                validation = await ValidateAsync(Step);

            }

            
            if (!validation.Any())
            {
                var dialogs = this.GetService<IDialogService>();

                // The stamp is set once; a step already completed with a date keeps its first
                // date. The single & evaluates both sides.
                if ((!Step.CompletedDate.HasValue || !Step.Completed) & complete)
                {
                    Step.Completed = true;
                    Step.CompletedDate = DateTime.UtcNow;
                }

                // Tare captured here is copied to every other step in the job that has a tare,
                // except other container capture steps; each is stored and, on a full save,
                // dispatched as if completed.
                if (Step is ContainerCaptureJobStepDetailModel detail)
                {
                    var tare = detail.Tare;
                    var steps = Job.GetJobSteps().Where(x => typeof(IJobStepDetailHasTare)
                          .IsAssignableFrom(x.GetType()) && typeof(ContainerCaptureJobStepDetailModel) != x.GetType()).Select(x => (IJobStepDetailHasTare)x);

                    foreach (var s in steps)
                    {
                        s.Tare = tare;

                        await UpdateJobStep(s, complete);
                    }

                }

                // The edited step is dispatched only when marked completed; navigation back runs
                // only on a full save and only after a dispatch with no validation errors.
                await UpdateJobStep(Step, false, async () =>
                {

                    if (complete)
                    {
                        await this.NavigateBack();
                    }
                });




            }
            else
            {
                // The page stays open, so the editor gets the user text back and the next save
                // joins the automated part only once.
                Step.Comment = MakeUserComment(Step.Comment).Item2;
                await RaiseEventAsync(new CommandValidationError
                {
                    Command = new JobStepSavedEvent(),
                    Results = validation
                });
            }

            binding = false;
        }

        /// <summary>
        /// Collects every failure instead of stopping at the first; no awaits, so it completes
        /// synchronously.
        /// </summary>
        private async Task<IEnumerable<IValidationResult>> ValidateAsync(IJobStepDetail argument)
        {
            var results = new List<ValidationResult>();

            if (argument is IJobStepDetailHasContainerNumber containerDetail)
            {
                if (string.IsNullOrWhiteSpace(containerDetail.ContainerNumber))
                {
                    results.Add(new ValidationResult(nameof(IJobStepDetailHasContainerNumber.ContainerNumber), "Container Number is required"));
                }
                else
                {
                    var result = Validation.ISO6346.Validate(containerDetail.ContainerNumber );

                    // A null result from the ISO 6346 check adds no error; when Item1 is false,
                    // Item2 supplies the message.
                    if (result !=null && !result.Item1)
                    {
                        results.Add(new ValidationResult(nameof(IJobStepDetailHasContainerNumber.ContainerNumber), result.Item2));
                    }

                    // The match is checked only when a number was entered.
                    if (containerDetail.ContainerNumber != containerDetail.ConfirmContainerNumber)
                    {
                        results.Add(new ValidationResult(nameof(IJobStepDetailHasContainerNumber.ConfirmContainerNumber), "Container numbers must match"));
                    }
                }
            }

            if (argument is IJobStepDetailHasSealNumber sealDetail)
            {
                if (string.IsNullOrWhiteSpace(sealDetail.SealNumber))
                {
                    results.Add(new ValidationResult(nameof(IJobStepDetailHasSealNumber.SealNumber), "Seal Number is required"));
                }
                else if (sealDetail.SealNumber != sealDetail.ConfirmSealNumber)
                {
                    // A mismatch is reported under SealNumber, not ConfirmSealNumber.
                    results.Add(new ValidationResult(nameof(IJobStepDetailHasSealNumber.SealNumber), "Seal numbers must match"));
                }
            }
            if (argument is IJobStepDetailHasTemperatureRecordingDevice tdDetail)
            {
                if (string.IsNullOrWhiteSpace(tdDetail.TemperatureRecordingDevice))
                {
                    results.Add(new ValidationResult(nameof(IJobStepDetailHasTemperatureRecordingDevice.TemperatureRecordingDevice),
                        "Temperature Recording Device is required"));
                }
            }

            // RequireComment is only switched on by the seal-update mode.
            if (RequireComment && string.IsNullOrWhiteSpace(argument.Comment))
            {
                results.Add(new ValidationResult(nameof(IJobStepDetail.Comment),
                    "Comment is required"));
            }

            if (!string.IsNullOrWhiteSpace(argument.Comment))
            {
                // The length counts the joined comment, template included: the default frame
                // "(M)|...|*" adds six characters, so the user text can be at most 244.
                if (argument.Comment.Length>250)
                {
                    results.Add(new ValidationResult(nameof(IJobStepDetail.Comment),
                        "Comment is too long"));
                }

            }

            if (string.IsNullOrWhiteSpace(argument.DeviceGpsLocation))
            {
                results.Add(new ValidationResult(nameof(IJobStepDetail.DeviceGpsLocation),
                    "Please turn on location services"));
            }




            return results;
        }
        /// <summary>
        /// Stamps and stores the step on the job and raises JobStepSavedEvent every time; a command
        /// is dispatched only when the step is completed or mockCompleted asks for it. The action
        /// runs after a dispatch with no validation errors, or at once when nothing is dispatched.
        /// </summary>
        private async Task UpdateJobStep(IJobStepDetail step, bool mockCompleted = false, Func<Task> action = null)
        {
            step.LastUpdated = DateTimeOffset.UtcNow;

            Job.UpdateJobStep(step);

            await RaiseEventAsync(new JobStepSavedEvent
            {
                JobId = Job.Id,
                Step = step
            });

            // The single | evaluates both operands.
            if (step.Completed | mockCompleted)
            {
                var result = await this.DispatchCommandAsync(step, true);

                if (!result.Validation.Any() && action!=null)
                {
                    await action();
                }
            }
            else if (action != null)
            {
                await action();
            }
        }
        private async void CopyGpsCoordinatesToClipboard()
        {
            // Does nothing when no step is bound or it has no location.
            if (!string.IsNullOrEmpty(Step?.DeviceGpsLocation))
            {
                await Clipboard.SetTextAsync(Step.DeviceGpsLocation);
            }
        }
        public ICommand CopyGpsCoordinatesToClipboardCommand => CreateCommand(CopyGpsCoordinatesToClipboard);
    }
}

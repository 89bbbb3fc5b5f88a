/*
 * Builds and sends a summary of the load currently being carried, taken from a job's completed
 * steps. When the screen shows, the driver's name comes from the current account, and the
 * container number, seal number and total weight are read from completed steps. CurrentStatus is
 * derived from the latest completed step. Send packs these values with the recipient and comment
 * the user entered into a SendShareLoadInfoCommand, validates the recipient, and dispatches the
 * command only if validation passes. A timer refreshes the displayed current time every 30
 * seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using Common.Contracts.Accounts;
using Common.Events;
using Common.ViewModels;
using Common.Validation;
using Contracts.Commands;
using Contracts.Interfaces;
using Contracts.Models.Mobile;
using Xamarin.Auth;

namespace Mobile.ViewModels
{
    public class ShareCurrentLoadViewModel: BaseViewModel
    {
        private readonly Timer _timer;
        
        public ShareCurrentLoadViewModel(IView view, JobModel job) : base(view)
        {
            Job = job;
            _timer = new Timer();
            // Interval is in milliseconds, so Now is re-announced every 30 seconds and bound clock
            // text updates without user action.
            _timer.Interval = 30000;
            _timer.Elapsed += (sender, args) => OnPropertyChanged(nameof(Now));
            _timer.Start();
        }

        public JobModel Job
        {
            get => Get<JobModel>();
            private set => Set(value);
        }

        public string Recipient
        {
            get => Get<string>();
            set => Set(value);
        }
        
        public DateTime Now => DateTime.Now;

        public string Driver
        {
            get => Get<string>();
            private set => Set(value);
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

        public decimal TotalWeight
        {
            get => Get<decimal>();
            private set => Set(value);
        }

        /// <summary>
        /// A null job, null steps or no completed step all give "Not Started". Otherwise the
        /// completed step with the highest Order wins, so with the steps of Order 1 and 3 done, the
        /// title of step 3 is shown.
        /// </summary>
        public string CurrentStatus => Job?.GetJobSteps()?.Any(x => x.Completed) != true ? "Not Started" : Job
            .GetJobSteps()
            .Where(x => x.Completed)
            .OrderBy(x => x.Order)
            .Last()
            .Title;

        public string Comment
        {
            get => Get<string>();
            set => Set(value);
        }
        
        public static readonly Regex EmailRegex = 
            new Regex(@"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-0-9a-z]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$", RegexOptions.IgnoreCase);
        public static readonly Regex PhoneNumberRegex = new Regex(@"(^[0-9]{10}$)|(^\+[0-9]{2}\s+[0-9]{2}[0-9]{8}$)|(^[0-9]{3}-[0-9]{4}-[0-9]{4}$)");
        
        protected override async Task OnShow()
        {
            await base.OnShow();

            var account = await this.DispatchQueryAsync<CurrentAccountQuery, Account>(new CurrentAccountQuery(), false);
            if (account != null)
            {
                Driver =account.Properties["full_name"];
            }
            
            OnPropertyChanged(nameof(CurrentStatus));

            // Steps are visited in list order, so when several completed steps carry a container
            // number, seal number or weight, the last one visited sets the value.
            Job.GetJobSteps()
                ?.Where(x => x.Completed)
                .ToList()
                .ForEach(step =>
                {
                    // Tare is reset for each step, so only a tare on the same step as the weight
                    // is added to it.
                    var tare = 0.0m;
                    if (step is IJobStepDetailHasContainerNumber containerStep)
                    {
                        ContainerNumber = containerStep.ContainerNumber;
                    }

                    if (step is IJobStepDetailHasSealNumber seal)
                    {
                        SealNumber = seal.SealNumber;
                    }

                    if (step is IJobStepDetailHasTare hasTare)
                    {
                        tare = hasTare.Tare;
                    }
                    
                    if (step is IJobStepDetailHasContainerWeight weightStep)
                    {
                        // When the weight already includes the container it is used as is;
                        // otherwise tare is added. For example, a tare of 2200.456 plus 18000.1
                        // gives 20200.556, rounded to 20200.56.
                        TotalWeight = Math.Round((weightStep.IncludesContainerWeight
                            ? weightStep.WeightExcludingContainer
                            : tare + weightStep.WeightExcludingContainer), 2);
                    }
                });
            SendCommand.CanExecute(null);
        }

        private async void Send()
        {
            var command = new SendShareLoadInfoCommand
            {
                Recipient = Recipient,
                DateTime = DateTime.Now,
                Driver = Driver,
                BookingRef = Job.BookingRef,
                ContainerNumber = ContainerNumber,
                TotalWeight = TotalWeight,
                PortOfDischarge = Job.PortOfDischarge,
                VesselName = Job.VesselName,
                SealNumber = SealNumber,
                CurrentStatus = CurrentStatus,
                Comment = Comment,
            };
            
            // The dispatch event is raised before validation, so it fires even when the command is
            // then rejected.
            await this.RaiseEventAsync(new CommandDispatched {Command = command});

            var validationResults = await ValidateAsync(command);

            if (!validationResults.Any())
            {
                var result = await this.DispatchCommandAsync(command, true);
                // The screen closes only when the dispatched command comes back with no validation
                // results; otherwise it stays open.
                if (!result.Validation.Any())
                {
                    await this.NavigateBack();
                }
            }
            else
            {
                await this.RaiseEventAsync(
                    new CommandValidationError
                    {
                        Command = command,
                        Results = validationResults
                    });
            }
        }
        
        public async Task<IEnumerable<IValidationResult>> ValidateAsync(SendShareLoadInfoCommand argument)
        {
            var results = new List<IValidationResult>();
            var to = argument.Recipient;
            // An empty recipient and a malformed one are checked separately, so at most one
            // message is returned for the Recipient field, and an empty list means the command is
            // valid.
            if (string.IsNullOrEmpty(argument.Recipient))
            {
                results.Add(new ValidationResult("Recipient", "Email Address is required"));
            }

            if (!string.IsNullOrEmpty(to) && !EmailRegex.IsMatch(to))
            {
                results.Add(new ValidationResult("Recipient", "Please enter a valid Email Address"));
            }
            
            return results;
        }
        
        public ICommand SendCommand => CreateCommand(Send, () => Job != null);
    }
}

/*
 * Lists the available cooking programs and starts one when the list selection changes. The
 * SelectedProgram getter always returns null, and the setter raises a change notice after each
 * pick. This clears the list selection, so the same program can be picked again.
 */
using EvleDor.Helpers;
using EvleDor.Resx;
using MvvmHelpers;
using System.Collections.Generic;
using Xamarin.Forms;

namespace EvleDor
{
    public class ProgramsViewModel : ViewModelBase
    {
        public ProgramsViewModel()
        {
            Title = AppResources.LabelPrograms;
        }

        public List<Program> Programs
        {
            get { return SmartCookService.Programs; }
        }

        public Program SelectedProgram
        {
            get { return null; }
            set
            {
                // A null value, such as the one sent when the list clears its selection, is
                // ignored.
                if (value != null)
                {
                    // A pick is rejected unless the machine is connected and stopped.
                    if (BleDeviceService.CurrentConnectionState != ConnectionState.Connected)
                    {
                        // The alert is started without awaiting, so the setter returns at once
                        // while it shows.
                        DialogHelper.AlertAsync(AppResources.MessageMachineNotConnected, AppResources.MessageErrorTitle, Application.Current.MainPage.Navigation);
                        OnPropertyChanged(nameof(SelectedProgram));
                        return;
                    }

                    if (SmartCookService.Status != MachineStatus.Stop)
                    {
                        DialogHelper.AlertAsync(AppResources.MessageMachineIsRunning, AppResources.MessageErrorTitle, Application.Current.MainPage.Navigation);
                        OnPropertyChanged(nameof(SelectedProgram));
                        return;
                    }

                    // Starting a bare program resets the stored recipe progress to no recipe, step
                    // -1 and no step running before set_program is broadcast.
                    Settings.Current.Recipe = null;
                    Settings.Current.RecipeCurrentStep = -1;
                    Settings.Current.IsStepRunning = false;

                    MessagingCenter.Send(MessageBroadcaster.Instance, "set_program", value);

                    // Only phones switch to the MySolreren page after starting a program; other
                    // idioms stay on this page.
                    if (Device.Idiom == TargetIdiom.Phone)
                    {
                        MessagingCenter.Send(MessageBroadcaster.Instance, "navigate_to_page_index", AppPage.MySolreren);
                    }

                    OnPropertyChanged(nameof(SelectedProgram));
                }
            }
        }
    }
}

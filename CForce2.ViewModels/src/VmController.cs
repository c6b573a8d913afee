/*
 * Start, stop and refresh commands call VmMain and are enabled from the case lock, the controller
 * status and the well couple count. Each change of the controller's message counter, observed on
 * the Splat scheduler, resyncs MessagesToShow against the controller's current message list.
 * Messages are matched only by their msgTicks value.
 */
using CForce2.Engine;
using ReactiveUI;
using Splat;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.InteropServices;

namespace CForce2.ViewModels;
public class VmController : VmBase
{
    public ControllerSettings Settings => Controller.Settings;


    public ReactiveCommand<Unit, Unit> StartCommand { get; private set; }
    public ReactiveCommand<Unit, Unit> StopCommand { get; private set; }
    public ReactiveCommand<Unit, Unit> RefreshCommand { get; private set; }

    public ObservableCollection<ControllerMessage> MessagesToShow = new();

    public VmController(VmMain vmMain) : base(vmMain)
    {

        var scheduler = Splat.Locator.Current.GetService<IScheduler>();

        // Start needs the lock held, a controller that is not running, and at least one well
        // couple.
        var startEnabled = this.WhenAnyValue(x => x.Cfc.OwnsLock, x => x.ControllerStatus, x=>x.Cfc.WellCoupleCount, (y1,y2,y3) => (y1 == true)&&(y2 != ControllerStatus.Running) && (y3>0));
        // Stop and refresh stay enabled in every status except Stopped.
        var stopEnabled = this.WhenAnyValue(x => x.ControllerStatus, (y => y != ControllerStatus.Stopped));
        var refreshEnabled = this.WhenAnyValue(x => x.ControllerStatus, (y => y != ControllerStatus.Stopped));
        StartCommand = ReactiveCommand.Create(VmMain.StartController, startEnabled);
        StopCommand = ReactiveCommand.Create(VmMain.StopController, stopEnabled);
        RefreshCommand = ReactiveCommand.Create(VmMain.RefreshController, refreshEnabled);

        // MessageChangeCount is used only as a trigger, and the messages themselves are fetched
        // again in updateMessagesToShow.
        this.WhenAnyValue(x => x.Controller.MessageChangeCount).ObserveOn(scheduler).Subscribe(_ => updateMessagesToShow()).DisposeWith(disposables);


    }

    /// <summary>
    /// The resync keeps the existing collection items instead of replacing the collection.
    /// </summary>
    void updateMessagesToShow()
    {
        var controllerMsgs = Controller.GetMessagesToShow();
        var newMsgSpan = CollectionsMarshal.AsSpan(controllerMsgs);

        //get list to be removed, remove them
        List<ControllerMessage> removeList = new();
        // An item is kept only if some new message has the same msgTicks. This nested scan costs
        // shown count times new count.
        for (int index = 0; index < MessagesToShow.Count; index++)
        {
            bool isKeep = false;
            int i = 0;
            while (i < newMsgSpan.Length)
            {
                if (MessagesToShow[index].msgTicks == newMsgSpan[i].msgTicks)
                {
                    isKeep = true;
                    break;
                }
                i++;
            }

            if (!isKeep)
            {
                removeList.Add(MessagesToShow[index]);
            }
        }

        // After removals, positions no longer line up, so each controller message is added only if
        // no shown item has its ticks.
        if (removeList.Count > 0)
        {
            removeList.ForEach(x => MessagesToShow.Remove(x));

            //get list to be added, add them
            foreach (var itemNew in controllerMsgs)
            {
                if (MessagesToShow.Any(x => x.msgTicks == itemNew.msgTicks) == false)
                {
                    MessagesToShow.Add(itemNew);
                }
            }
        }
        else
        {
            // With nothing removed, only the tail beyond the current count is appended by
            // position. For example, 3 shown and 5 from the controller adds items 3 and 4, and a
            // list of 3 or fewer adds nothing.
            for (int i = MessagesToShow.Count; i < controllerMsgs.Count; i++)
            {
                MessagesToShow.Add(controllerMsgs[i]);
            }

        }
    }


}

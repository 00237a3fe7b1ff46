/*
 * Shows notifications from a NotificationsViewModel, which it creates and binds in the
 * constructor. Each time the page appears it loads a list, and it loads more as rows scroll into
 * view. Once a further load leaves the view model's offset unchanged, no more loads are attempted
 * while the page lives.
 */
using System;
using RenlaVik.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenlaVik.Views
{
    public partial class NotificationsPage : BaseContentPage
    {
        /// <summary>
        /// Rows before the loaded end that trigger the next load: with an offset of 30, the
        /// appearance of item 20 requests more.
        /// </summary>
        int loadListBeforeCount = 10;
        int NotificationListOffsetValue = -1;
        bool lastItemLessThanLimit;

        public NotificationsPage()
        {
            InitializeComponent();
            Console.WriteLine("ObraVoAppNotification - NotificationsPage : NotificationsPage");
            BindingContext = new NotificationsViewModel();

            notificationListView.ItemAppearing += async (sender, e) =>
            {
                var model = (NotificationsViewModel)BindingContext;
                if (model != null && e.ItemIndex == model.NotificationListOffset - loadListBeforeCount)
                {
                    // Keeps the offset from before the load, so that the comparison after it can
                    // tell whether rows were added.
                    NotificationListOffsetValue = model.NotificationListOffset;
                    if(!lastItemLessThanLimit)//ถ้าจำนวนรายการใน item ล่าสุดไม่น้อยกว่า Item Limit
                    {
                        await model.LoadNotificationsToViewAsync(true);
                        if(NotificationListOffsetValue == model.NotificationListOffset)
                        {
                            //ถ้า offset ไม่เพิ่มขึ้น แสดงว่า Item นั้นเป็น Item ล่าสุด
                            lastItemLessThanLimit = true;
                            
                        }
                        else
                        {
                            lastItemLessThanLimit = false;
                        }
                    }
                }
            };
        }



        protected override void OnAppearing()
        {
            base.OnAppearing();
            var model = (NotificationsViewModel)BindingContext;
            // Not awaited, so OnAppearing returns before loading finishes.
            model.LoadNotificationsToViewAsync(false);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Console.WriteLine("ObraVoAppNotification - NotificationsPage : OnDisappearing");
        }
    }
}

/*
 * Builds the ordered list of menu tiles and maps each tile type to its icon name. TileItems starts
 * from AdminSettings.MenuItems and recognises four entries by their exact English title. It
 * replaces each recognised title with the localized one, assigns the tile type, then appends the
 * optional tiles and the three fixed ones. TileImageName gives the icon name for a type, matching
 * the names TileItems uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenlaVik.Models;
using RenlaVik.Resx;
using RenlaVik.Settings;
using static RenlaVik.Settings.AdminSettings;

namespace RenlaVik.Helpers
{
    public class MenuTileHandler
    {
        /// <summary>
        /// These are the exact titles TileItems looks for in AdminSettings.MenuItems. The
        /// comparison is ordinal and case-sensitive, so "daily screening" would not match and that
        /// item would keep its title and type.
        /// </summary>
        static string DailyScreeningKey
        {
            get
            {
                return "Daily Screening";
            }
        }

        static string RiskStratifictionKey
        {
            get
            {
                return "Risk Stratification";
            }
        }

        static string ReturnToWorkKey
        {
            get
            {
                return "Return To Work";
            }
        }

        static string DailySymptomsTrackerKey
        {
            get
            {
                return "Daily Symptoms Tracker";
            }
        }

        /// <summary>
        /// Icon resource names: tiles created in TileItems use them directly, and TileImageName
        /// returns them by type.
        /// </summary>
        static string DailyScreeningImage
        {
            get
            {
                return "dailyScreeningMenuIcon";
            }
        }

        static string RiskStratifictionImage
        {
            get
            {
                return "riskMenuIcon";
            }
        }

        static string ReturnToWorkImage
        {
            get
            {
                return "returnWorkMenuIcon";
            }
        }

        static string DailySymptomsTrackerImage
        {
            get
            {
                return "dailySymptomMenuIcon";
            }
        }

        static string TestingImage
        {
            get
            {
                return "testingMenuIcon";
            }
        }

        static string MedicalHistoryImage
        {
            get
            {
                return "medicalHistoryMenuIcon";
            }
        }

        static string AttestationImage
        {
            get
            {
                return "AttestationMenuIcon";
            }
        }

        static string NotificationImage
        {
            get
            {
                return "bellMenuIcon";
            }
        }

        static string SettingsImage
        {
            get
            {
                return "settingsMenuIcon";
            }
        }

        static string AboutImage
        {
            get
            {
                return "aboutMenuIcon";
            }
        }
        static string OrderMenuImage
        {
            get
            {
                return "OrderMenuIcon";
            }
        }

        public static List<TileItem> TileItems(bool showTestingMenu, bool showMedicalHistory, bool showAttestationMenu, bool showOrderMenu)
        {
            List<TileItem> tiles = new List<TileItem>();
            if (AdminSettings.MenuItems != null)
            {
                // ToList copies the list but not the TileItem objects, so the changes below also
                // land on the items held in AdminSettings.MenuItems. On a later call, the already
                // localized titles may no longer match the keys.
                tiles = AdminSettings.MenuItems.ToList<TileItem>();
                // Items whose title matches no key keep their title, type and image unchanged.
                foreach(TileItem item in tiles)
                {
                    // The localized title replaces the key, so after this loop the item no longer
                    // carries the key text, only its Type.
                    if(item.Title == DailyScreeningKey)
                    {
                        item.Title = AppResources.dailyscreening;
                        item.Type = TileType.DailyScreening;
                    }
                    else if(item.Title == RiskStratifictionKey)
                    {
                        item.Title = AppResources.Risk_Stratification;
                        item.Type = TileType.Risk;
                    }
                    else if(item.Title == ReturnToWorkKey)
                    {
                        item.Title = AppResources.Return_To_Work;
                        item.Type = TileType.RTW;
                    }
                    else if(item.Title == DailySymptomsTrackerKey)
                    {
                        item.Title = AppResources.Dailysymptomstracker;
                        item.Type = TileType.DailySymptomsTracker;
                    }
                }
            }

            // Optional tiles follow the MenuItems tiles in a fixed order: Testing, Medical
            // History, Attestation, Order.
            if (showTestingMenu)
            {
                // Tiles created here get an empty Url, while MenuItems tiles keep whatever Url
                // they came with.
                tiles.Add(new TileItem
                {
                    Title = AppResources.Testing,
                    ImageName = TestingImage,
                    Url = "",
                    Type =TileType.Testing
                });
            }

            if (showMedicalHistory)
            {
                tiles.Add(new TileItem
                {
                    Title = AppResources.Medical_Testing_History,
                    ImageName = MedicalHistoryImage,
                    Url = "",
                    Type = TileType.MedicalHistory
                });
            }

            if (showAttestationMenu)
            {
                tiles.Add(new TileItem
                {
                    Title = AppResources.Attestation,
                    ImageName = AttestationImage,
                    Url = "",
                    Type = TileType.Attestation
                });
            }


            if (showOrderMenu)
            {
                tiles.Add(new TileItem
                {
                    Title = AppResources.Order,
                    ImageName = OrderMenuImage,
                    Url = "",
                    Type = TileType.Order
                });
            }
            // Notification, Settings and About are always appended last. With MenuItems null and
            // every flag false the result holds exactly these three tiles, and two MenuItems with
            // all flags true give nine.
            tiles.Add(new TileItem
            {
                Title = AppResources.Notification,
                ImageName = NotificationImage,
                IsNotification=true,
                Url = "",
                Type = TileType.Notifications
            });
            tiles.Add(new TileItem
            {
                Title = AppResources.Settings,
                ImageName = SettingsImage,
                Url = "",
                Type = TileType.Settings
            });

            tiles.Add(new TileItem
            {
                Title = AppResources.About,
                ImageName = AboutImage,
                Url = "",
                Type = TileType.About
            });

            return tiles;
        }

        /// <summary>
        /// Returns null for any TileType without a case here.
        /// </summary>
        public static string TileImageName(TileType tileType)
        {
            string image = null;
            // Covers the four types assigned from MenuItems and every type TileItems creates, so
            // each tile it builds can get an icon through this switch.
            switch (tileType)
            {
                case TileType.DailyScreening:
                    image = DailyScreeningImage;
                    break;
                case TileType.Risk:
                    image = RiskStratifictionImage;
                    break;
                case TileType.RTW:
                    image = ReturnToWorkImage;
                    break;
                case TileType.DailySymptomsTracker:
                    image = DailySymptomsTrackerImage;
                    break;
                case TileType.Testing:
                    image = TestingImage;
                    break;
                case TileType.MedicalHistory:
                    image = MedicalHistoryImage;
                    break;
                case TileType.Attestation:
                    image = AttestationImage;
                    break;
                case TileType.Notifications:
                    image = NotificationImage;
                    break;
                case TileType.Settings:
                    image = SettingsImage;
                    break;
                case TileType.About:
                    image = AboutImage;
                    break;
                case TileType.Order:
                    image = OrderMenuImage;
                    break;
            }
            return image;
        }
    }
}

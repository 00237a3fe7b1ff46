// Stand-in for the app's backend: self ordering of test kits and the employee attestation.
using RenlaVik.Models;
using RenlaVik.Models.WorkMatters;
using RenlaVik.Settings;

namespace RenlaVik.Server.Endpoints
{
    /// <summary>
    /// Test kit orders within the employer's limit (so many kits in so many days), and the
    /// attestation employees give every so many days.
    /// </summary>
    public static class Orders
    {
        public static void Map(RouteGroupBuilder bearer, ServerState state)
        {
            #region Self ordering
            bearer.MapForUser(state, APISettings.CheckSelfOrdering, user => state.EmployerOf(user).SelfOrdering != null);

            // What the order form starts with: the employer's settings, the address of the last
            // order (else of the user's test kit details), and how many kits are left to order.
            bearer.MapForUser(state, APISettings.GetEmployeeOrderDetails, user =>
            {
                var employer = state.EmployerOf(user);
                var settings = employer.SelfOrdering;
                if (settings == null)
                {
                    return null;
                }
                var last = user.Orders.LastOrDefault();
                var details = user.Demographic;
                return new UserOrderInfoModel
                {
                    EmployerId = employer.EmployerId.ToString(),
                    EmployerName = employer.Name,
                    VendorID = settings.VendorIds.FirstOrDefault(),
                    OrderType = settings.OrderType,
                    TestTypeId = settings.TestKitTypeIds.FirstOrDefault(),
                    ChargeBackCode = settings.ChargeBackCode,
                    ChargeBackCodeLabel = settings.ChargeBackCodeLabel,
                    ChargeBackCodeRequired = settings.ChargeBackCodeRequired,
                    Address = last?.Address ?? details?.Address,
                    City = last?.City ?? details?.City,
                    ZipCode = last?.ZipCode ?? details?.ZipCode,
                    Country = last?.Country ?? details?.CountryCode ?? user.CountryCode,
                    State = last?.State ?? details?.State ?? user.StateCode,
                    TestKitQuantity = settings.TestKitQuantity,
                    WindowTimeDays = settings.WindowTimeDays,
                    RemainingQuantity = Remaining(user, settings)
                };
            });

            bearer.MapForUser(state, APISettings.GetSelfOrderingTestKitTypesById, user =>
            {
                var settings = state.EmployerOf(user).SelfOrdering;
                return state.Lookups.TestKitTypes.Where(t => settings != null && settings.TestKitTypeIds.Contains(t.TestTypeID)).ToList();
            });

            bearer.MapForUser(state, APISettings.GetAssignedVendor, user =>
            {
                var settings = state.EmployerOf(user).SelfOrdering;
                return state.Lookups.Vendors.Where(v => settings != null && settings.VendorIds.Contains(v.VendorID ?? 0)).ToList();
            });

            bearer.MapGet(APISettings.GetAllOrderTypes, () => Api.Json(state.Lookups.OrderTypes));

            // An order within the remaining quantity is kept and the user notified; one over it is
            // refused with the reason.
            bearer.MapPost(APISettings.PlaceEmployeeOrder, async (HttpContext context) =>
            {
                var body = await Api.Body<PlacedOrder>(context.Request);
                var user = state.FindUserById(body.UserId) ?? Api.CurrentUser(context);
                var settings = state.EmployerOf(user).SelfOrdering;
                var remaining = settings == null ? 0 : Remaining(user, settings);
                string refusal = null;
                if (settings == null)
                {
                    refusal = "Your employer does not offer test kit orders.";
                }
                else if (!int.TryParse(body.TestKitQuantity, out var quantity) || quantity < 1)
                {
                    refusal = "Enter a valid test kit quantity.";
                }
                else if (quantity > remaining)
                {
                    refusal = $"You can order {remaining} more test kit(s) in this {settings.WindowTimeDays}-day period.";
                }
                else if (!settings.VendorIds.Contains(body.VendorId ?? 0) || !settings.TestKitTypeIds.Contains(body.TestTypeId))
                {
                    refusal = "This vendor or test kit type is not offered.";
                }
                if (refusal != null)
                {
                    return Api.Json(new EmployeeOrderResponseModel { OrderPlaced = false, Message = refusal });
                }
                body.PlacedOn = DateTime.UtcNow;
                user.Orders.Add(body);
                state.Notify(user, "Order placed", $"<p>Your order of {body.TestKitQuantity} test kit(s) is placed. It will be sent to {body.Address}, {body.City} {body.ZipCode}.</p>");
                return Api.Json(new EmployeeOrderResponseModel { OrderPlaced = true, Message = "Order placed" });
            });
            #endregion

            #region Attestation
            // The employer's attestation, while the user has not given one in its period.
            bearer.MapForUser(state, APISettings.GetAttestationInfo, user =>
            {
                var attestation = state.EmployerOf(user).Attestation;
                var due = attestation != null && !user.Attestations.Any(a => a > DateTime.UtcNow.AddDays(-attestation.AttestationPeriod));
                return due ? new List<EmployeeAttestationModel> { attestation } : new List<EmployeeAttestationModel>();
            });

            // The body comes with camelCase names.
            bearer.MapPost(APISettings.SaveAttestationInfo, async (HttpContext context) =>
            {
                var body = await Api.Body<UserIdEmployerIdParams>(context.Request);
                var user = state.FindUserById(body.userId) ?? Api.CurrentUser(context);
                if (state.EmployerOf(user).Attestation == null)
                {
                    return Api.Json("No attestation is asked of this user");
                }
                user.Attestations.Add(DateTime.UtcNow);
                return Api.Json("success");
            });
            #endregion
        }

        #region Helpers
        /// <summary>
        /// Test kits the user may still order: the limit less those ordered in the last
        /// WindowTimeDays days.
        /// </summary>
        private static int Remaining(UserRecord user, OrderSettings settings)
        {
            var since = DateTime.UtcNow.AddDays(-settings.WindowTimeDays);
            var ordered = user.Orders.Where(o => o.PlacedOn > since).Sum(o => int.TryParse(o.TestKitQuantity, out var quantity) ? quantity : 0);
            return Math.Max(settings.TestKitQuantity - ordered, 0);
        }
        #endregion
    }
}

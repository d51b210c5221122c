/// <summary>
/// The kinds of vehicle a lane can allow.
/// </summary>
public enum VehicleTypes
{
    Car,
    Bus
}

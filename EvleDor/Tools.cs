/*
 * Accessory tools by numeric code; unmarked members follow declaration order, so FilterBasket is
 * 3, Spatula is 4 and MeasuringCup is 6.
 */
namespace EvleDor;

public enum Tools
{
    Custom, //0
    Butterfly, //1
    Steamer, //2
    FilterBasket,
    Spatula,
    Kneading, //5
    MeasuringCup
}

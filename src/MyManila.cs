/*
 * Panel item and checkbox item subclasses that each add an integer YIndex field.
 */
using MichyPrima.ManilaDotNetSDK;

namespace TrainScheduler
{
    class MyManilaPanelItem : ManilaPanelItem
    {
        public int YIndex;
    }

    class MyManilaPanelCheckBoxItem : ManilaPanelCheckBoxItem
    {
        public int YIndex;
    }
}

int Motor_Speed(int inPercent)
{
    return inPercent > 100 ? 100 : inPercent;
}

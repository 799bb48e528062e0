#include <cstdio>
#include "motor.h"

int main()
{
    std::printf("Hello from EV3, motor speed %d\n", Motor_Speed(150));
    return 0;
}

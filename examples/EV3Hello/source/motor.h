#ifndef MOTOR_H
#define MOTOR_H

int Motor_Speed(int inPercent);

#endif

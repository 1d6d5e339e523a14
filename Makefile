DB = reg.db

src/bin/Reg.dll: src/*.cs
	mkdir -p src/bin
	mcs -target:library -out:$@ -r:System.Web -r:System.Configuration -r:System.Data src/*.cs

test: src/bin/Reg.dll
	sh tests/run.sh

run: src/bin/Reg.dll
	python3 stubs/tds.py src/users.sql $(DB) & \
	fastcgi-mono-server4 /applications=/:$(CURDIR)/src /socket=tcp:127.0.0.1:9000 & \
	nginx -p $(CURDIR)/ -c nginx.conf

.PHONY: test run
